// Stand-in for the maker's ThinkGeo projection add-on (LANNOLOR.MapSuite.Core): a ThinkGeo projection between two
// coordinate systems given as WKT (.prj text), computed by ProjNET.
namespace LANNOLOR.MapSuite.Core
{
    using System;
    using LANNOLOR.Projections;
    using ProjNet.CoordinateSystems.Transformations;
    using ThinkGeo.MapSuite.Core;

    /// <summary>Converts between an internal (the map's) and an external (the source's) coordinate system.</summary>
    public class PrjProjection : Projection
    {
        private readonly string _internalPrj;
        private readonly string _externalPrj;
        private MathTransform _toExternal;
        private MathTransform _toInternal;

        public PrjProjection(string internalPrj, string externalPrj)
        {
            _internalPrj = internalPrj;
            _externalPrj = externalPrj;
        }

        protected override void OpenCore()
        {
            var internalSystem = ProjectionReader.Read(_internalPrj) ?? throw new ArgumentException("Not a coordinate system: " + _internalPrj);
            var externalSystem = ProjectionReader.Read(_externalPrj) ?? throw new ArgumentException("Not a coordinate system: " + _externalPrj);
            _toExternal = ProjectionReader.Transform(internalSystem, externalSystem);
            _toInternal = ProjectionReader.Transform(externalSystem, internalSystem);
        }

        protected override Vertex[] ConvertToExternalProjectionCore(double[] x, double[] y) => Convert(_toExternal, x, y);

        protected override Vertex[] ConvertToInternalProjectionCore(double[] x, double[] y) => Convert(_toInternal, x, y);

        private static Vertex[] Convert(MathTransform transform, double[] x, double[] y)
        {
            if (transform == null)
                throw new InvalidOperationException("The projection is not open.");
            var result = new Vertex[x.Length];
            for (var i = 0; i < x.Length; i++)
            {
                double tx = x[i], ty = y[i];
                transform.Transform(ref tx, ref ty);
                result[i] = new Vertex(tx, ty);
            }
            return result;
        }
    }
}
