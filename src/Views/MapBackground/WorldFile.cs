namespace LANNOLOR.Welrilio.MapView.Views.MapBackground
{
    /// <summary>
    /// Stores general characteristics of a world file
    /// </summary>
    public class WorldFile
    {
        /// <summary>
        /// Lower Left coordinate
        /// </summary>
        public double X0;
        /// <summary>
        /// Lower Left coordinate
        /// </summary>
        public double Y0;
        /// <summary>
        /// Upper Left coordinate
        /// </summary>
        public double X1;
        /// <summary>
        /// Upper Left coordinate
        /// </summary>
        public double Y1;
        /// <summary>
        /// Projection of the world file coordinates
        /// </summary>
        public string Projection;

        /// <summary>
        /// Constructor
        /// </summary>
        public WorldFile()
        {
            // All corners start at zero and the projection empty, so a caller can tell an unread
            // file by its empty projection.
            X0 = 0.0;
            Y0 = 0.0;
            X1 = 0.0;
            Y1 = 0.0;
            Projection = string.Empty;
        }
    }
}
