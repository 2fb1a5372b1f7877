/*
 * Draws each line feature as a mesh arc: the line in the outer pen, then a circle on each vertex.
 * End nodes use NodeStyle and interior vertices use VertexStyle. Every constructor ends in
 * _InitStyle, so both point styles start with defaults that the properties can replace before
 * drawing.
 */
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Welrilio.MapView.Views.CustomizedStyles
{
    public class MeshArcStyle : LineStyle
    {
        private PointStyle _nodeStyle;
        private PointStyle _vertexStyle;

        public PointStyle NodeStyle
        {
            get { return _nodeStyle; }
            set { _nodeStyle = value; }
        }

        public PointStyle VertexStyle
        {
            get { return _vertexStyle; }
            set { _vertexStyle = value; }
        }

        public MeshArcStyle()
        {
            _InitStyle();
        }

        public MeshArcStyle(GeoPen outerPen) : base(outerPen)
        {
            _InitStyle();
        }

        public MeshArcStyle(GeoPen outerPen, GeoPen innerPen) : base(outerPen, innerPen)
        {
            _InitStyle();
        }

        public MeshArcStyle(GeoPen outerPen, GeoPen innerPen, GeoPen centerPen) : base(outerPen, innerPen, centerPen)
        {
            _InitStyle();
        }

        /// <summary>
        /// The defaults are blue circles of size 6 for nodes and red circles of size 5 for
        /// vertices. Drawing reads only SymbolSize and SymbolSolidBrush from these styles.
        /// </summary>
        private void _InitStyle()
        {
            _nodeStyle = PointStyles.CreateSimplePointStyle(PointSymbolType.Circle, GeoColor.StandardColors.Blue, GeoColor.StandardColors.Blue, 6);
            _vertexStyle = PointStyles.CreateSimplePointStyle(PointSymbolType.Circle, GeoColor.StandardColors.Red, GeoColor.StandardColors.Red, 5);
        }

        protected override void DrawCore(System.Collections.Generic.IEnumerable<Feature> features, GeoCanvas canvas,
            System.Collections.ObjectModel.Collection<SimpleCandidate> labelsInThisLayer,
            System.Collections.ObjectModel.Collection<SimpleCandidate> labelsInAllLayers)
        {
            foreach (var f in features)
            {
                // Features whose shape is not a LineShape are passed over without drawing
                // anything.
                var lineshape = f.GetShape() as LineShape;
                if (lineshape != null)
                {
                    // Draw the arc
                    canvas.DrawLine(f, OuterPen, DrawingLevel.LevelOne);
                    // Draw the nodes
                    int count = lineshape.Vertices.Count;
                    // The first vertex is a node drawn on LevelThree, above the vertex markers on
                    // LevelTwo and the line on LevelOne.
                    canvas.DrawEllipse(new PointShape(lineshape.Vertices[0].X, lineshape.Vertices[0].Y), _nodeStyle.SymbolSize, _nodeStyle.SymbolSize, _nodeStyle.SymbolSolidBrush, DrawingLevel.LevelThree);
                    // Interior vertices run from index 1 to count-2; for example, count 4 marks
                    // indices 1 and 2, and a two-vertex line marks none.
                    for (int i = 1; i < count - 1; i++)
                    {
                        canvas.DrawEllipse(new PointShape(lineshape.Vertices[i].X, lineshape.Vertices[i].Y), _vertexStyle.SymbolSize, _vertexStyle.SymbolSize, _vertexStyle.SymbolSolidBrush, DrawingLevel.LevelTwo);
                    }
                    // The end node is drawn only when the last vertex differs from the first, so a
                    // closed arc does not get its shared node drawn twice.
                    if (lineshape.Vertices[0] != lineshape.Vertices[count - 1])
                    {
                        canvas.DrawEllipse(new PointShape(lineshape.Vertices[count - 1].X, lineshape.Vertices[count - 1].Y), _nodeStyle.SymbolSize, _nodeStyle.SymbolSize, _nodeStyle.SymbolSolidBrush, DrawingLevel.LevelThree);
                    }
                }
            }
        }
    }
}
