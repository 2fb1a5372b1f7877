#region Using directives

using System.Collections.Generic;

#endregion

namespace LANNOLOR.Welrilio.MapView
{
    /// <summary>
    /// Holds a geometry together with its name and attribute columns.
    /// </summary>
    public class GeometryContainer
    {
        #region Public fields

        /// <summary>
        /// Geometry as well-known binary.
        /// </summary>
        public byte[] WKB;

        /// <summary>
        /// Name of the geometry.
        /// </summary>
        public string Name;

        /// <summary>
        /// Attribute column names.
        /// </summary>
        public List<string> ColumnNames = new List<string>();

        /// <summary>
        /// Attribute column values.
        /// </summary>
        public List<string> ColumnValues = new List<string>();

        #endregion Public fields
    }
}
