using System.Collections.Generic;
using System.Collections.ObjectModel;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Welrilio.MapView.Views.MapAdornments
{
    /// <summary>
    /// Renders its own layers into an off-screen image around the current view, outlines the main
    /// map's extent on it, and places the image at the adornment location.
    /// </summary>
    public class MiniMapAdornmentLayer : AdornmentLayer
    {
        private Collection<Layer> layers;
        private int width;
        private int height;

        #region Constructor
        /// <summary>
        /// Creates an instance of the MiniMap adornment.
        /// </summary>
        public MiniMapAdornmentLayer()
            : this(new Layer[] {}, 100, 100) { }

        /// <summary>
        /// Creates an instance of the MiniMap adornment.
        /// </summary>
        /// <param name="width">Width of the mini map.</param>
        /// <param name="height">Height of the mini map.</param>
        public MiniMapAdornmentLayer(int width, int height)
            : this(new Layer[] {}, width, height) { }
        
        /// <summary>
        /// Creates an instance of the MiniMap adornment.
        /// </summary>
        /// <param name="layers">A list of the layers for the mini map.</param>
        /// <param name="width">Width of the mini map.</param>
        /// <param name="height">Height of the mini map.</param>
        public MiniMapAdornmentLayer(IEnumerable<Layer> layers, int width, int height)
        {
            // The passed layers are copied into a new collection; changes go through Layers
            // afterwards.
            this.layers = new Collection<Layer>();
            foreach (Layer layer in layers)
            {
                this.layers.Add(layer);
            }
            this.width = width;
            this.height = height;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the layers in this map.
        /// </summary>
        public Collection<Layer> Layers
        {
            get { return layers; }
        }

        /// <summary>
        /// Gets or sets the width of this mini map.
        /// </summary>
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// Gets or sets the height of this mini map.
        /// </summary>
        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        #endregion

        /// <summary>
        /// Returns the image centre: the drawing location plus half the size, moved 10 pixels
        /// inward from the edges the location sits against. For UpperLeft at (0, 0) with a 100x100
        /// map, the centre is (60, 60). Center positions get no inset.
        /// </summary>
        private void GetXYOffsetInScreen(ScreenPointF drawingLocation, out float xOffset, out float yOffset)
        {
            float xOffsetRight = 0;
            float yOffsetBottom = 0;

            switch (Location)
            {
                case AdornmentLocation.CenterLeft:
                    xOffsetRight = 10;
                    break;
                case AdornmentLocation.CenterRight:
                    xOffsetRight = -10;
                    break;
                case AdornmentLocation.LowerCenter:
                    yOffsetBottom = -10;
                    break;
                case AdornmentLocation.LowerLeft:
                    xOffsetRight = 10;
                    yOffsetBottom = -10;
                    break;
                case AdornmentLocation.LowerRight:
                    xOffsetRight = -10;
                    yOffsetBottom = -10;
                    break;
                case AdornmentLocation.UpperCenter:
                    yOffsetBottom = 10;
                    break;
                case AdornmentLocation.UpperLeft:
                    xOffsetRight = 10;
                    yOffsetBottom = 10;
                    break;
                case AdornmentLocation.UpperRight:
                    xOffsetRight = -10;
                    yOffsetBottom = 10;
                    break;
            }

            xOffset = drawingLocation.X + width / 2 + xOffsetRight;
            yOffset = drawingLocation.Y + height / 2 + yOffsetBottom;
        }

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            // _minimap image for draw
            var minimap = new GeoImage(width, height);
            // The extent is fitted to the mini map's aspect ratio, then widened so the area around
            // the current view is also shown.
            var extent = ExtentHelper.GetDrawingExtent(canvas.CurrentWorldExtent, width, height);
            extent.ScaleUp(350);

            // New canvas
            var drawingCanvas = new GdiPlusGeoCanvas();
            // Drawing goes into the minimap image, not the main canvas, until EndDrawing.
            drawingCanvas.BeginDrawing(minimap, extent, canvas.MapUnit);

            // Draw the layers
            foreach (Layer layer in layers)
            {
                // Hidden layers are left out of the mini map.
                if (layer.IsVisible)
                {
                    layer.Draw(drawingCanvas, labelsInAllLayers);
                }
            }

            // Grey border just inside the mini map's edge.
            AreaBaseShape centerPointToDrawing = AreaBaseShape.ScaleDown(drawingCanvas.CurrentWorldExtent, 1);
            drawingCanvas.DrawArea(centerPointToDrawing, new GeoPen(GeoColor.StandardColors.Gray,2), DrawingLevel.LevelOne);
            // Black box marking the area the main map currently shows.
            drawingCanvas.DrawArea(canvas.CurrentWorldExtent, new GeoPen(GeoColor.StandardColors.Black, 2), DrawingLevel.LevelOne);
            // Must run before the image is placed on the main canvas so the drawing is in the
            // image.
            drawingCanvas.EndDrawing();

            // Draw the Map
            ScreenPointF drawingLocation = GetDrawingLocation(canvas, width, height);
            {
                float xOffset;
                float yOffset;
                GetXYOffsetInScreen(drawingLocation, out xOffset, out yOffset);
                // Drawn pixel for pixel at the computed centre, so the Width and Height settings
                // are the on-screen size.
                canvas.DrawScreenImageWithoutScaling(minimap, xOffset, yOffset, DrawingLevel.LevelOne, 0, 0, 0);
            }
        }
    }
}
