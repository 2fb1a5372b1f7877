// Stand-in for ThinkGeo MapSuite Core: adornment layers (screen-placed decorations): the base with its placement,
// a plain scale bar and a legend drawn with System.Drawing through the canvas.
namespace ThinkGeo.MapSuite.Core
{
    using System;
    using System.Collections.ObjectModel;
    using System.Drawing;

    public enum AdornmentLocation { UseOffsets, UpperLeft, UpperCenter, UpperRight, CenterLeft, Center, CenterRight, LowerLeft, LowerCenter, LowerRight }

    public enum UnitSystem { Metric, Imperial }

    /// <summary>A layer drawn in screen space at <see cref="Location"/> shifted by the pixel offsets.</summary>
    public abstract class AdornmentLayer : Layer
    {
        public AdornmentLocation Location { get; set; } = AdornmentLocation.UpperLeft;

        public float Width { get; set; }

        public float Height { get; set; }

        public float XOffsetInPixel { get; set; }

        public float YOffsetInPixel { get; set; }

        /// <summary>Drawn behind the adornment when set.</summary>
        public AreaStyle BackgroundMask { get; set; }

        /// <summary>The upper-left pixel of an adornment of the given size.</summary>
        protected ScreenPointF GetDrawingLocation(GeoCanvas canvas, float adornmentWidth, float adornmentHeight)
        {
            float x = 0, y = 0;
            switch (Location)
            {
                case AdornmentLocation.UpperCenter:
                case AdornmentLocation.Center:
                case AdornmentLocation.LowerCenter:
                    x = (canvas.Width - adornmentWidth) / 2;
                    break;
                case AdornmentLocation.UpperRight:
                case AdornmentLocation.CenterRight:
                case AdornmentLocation.LowerRight:
                    x = canvas.Width - adornmentWidth;
                    break;
            }

            switch (Location)
            {
                case AdornmentLocation.CenterLeft:
                case AdornmentLocation.Center:
                case AdornmentLocation.CenterRight:
                    y = (canvas.Height - adornmentHeight) / 2;
                    break;
                case AdornmentLocation.LowerLeft:
                case AdornmentLocation.LowerCenter:
                case AdornmentLocation.LowerRight:
                    y = canvas.Height - adornmentHeight;
                    break;
            }

            return new ScreenPointF(x + XOffsetInPixel, y + YOffsetInPixel);
        }

        /// <summary>Draws <see cref="BackgroundMask"/> over a screen rectangle.</summary>
        internal void DrawMask(GeoCanvas canvas, RectangleF r)
        {
            if (BackgroundMask == null)
            {
                return;
            }

            var ring = new[] { new PointF(r.Left, r.Top), new PointF(r.Right, r.Top), new PointF(r.Right, r.Bottom), new PointF(r.Left, r.Bottom) };
            GeoBrush brush = BackgroundMask.FillCustomBrush ?? BackgroundMask.FillSolidBrush;
            canvas.DrawScreenArea(new[] { ring }, BackgroundMask.OutlinePen, brush, DrawingLevel.LevelOne, BackgroundMask.PenBrushDrawingOrder);
        }
    }

    /// <summary>A bar of a round length (about 100 pixels) with its length written above.</summary>
    public class ScaleBarAdornmentLayer : AdornmentLayer
    {
        public ScaleBarAdornmentLayer()
        {
            Location = AdornmentLocation.LowerLeft;
            Width = 170;
            Height = 40;
        }

        public UnitSystem UnitFamily { get; set; }

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            RectangleShape extent = canvas.CurrentWorldExtent;
            double metersPerPixel = extent.Width * Units.MetersPerShapeUnit(canvas.MapUnit, extent.GetCenterPoint().Y) / canvas.Width;
            if (!(metersPerPixel > 0) || double.IsInfinity(metersPerPixel))
            {
                return;
            }

            bool metric = UnitFamily == UnitSystem.Metric;
            double unitMeters = metric ? 1 : 0.3048;
            double bigUnitMeters = metric ? 1000 : 1609.344;
            double length = NiceNumber(100 * metersPerPixel / unitMeters) * unitMeters;
            string text;
            if (length >= bigUnitMeters)
            {
                length = NiceNumber(length / bigUnitMeters) * bigUnitMeters;
                text = (length / bigUnitMeters).ToString("0.###") + (metric ? " km" : " mi");
            }
            else
            {
                text = (length / unitMeters).ToString("0.###") + (metric ? " m" : " ft");
            }

            float pixels = (float)(length / metersPerPixel);
            ScreenPointF at = GetDrawingLocation(canvas, Width, Height);
            float x = at.X + 10, y = at.Y + Height - 12;
            var pen = new GeoPen(GeoColor.StandardColors.Black, 1);
            var white = new GeoSolidBrush(GeoColor.StandardColors.White);
            var black = new GeoSolidBrush(GeoColor.StandardColors.Black);
            var bar = new[] { new PointF(x, y), new PointF(x + pixels, y), new PointF(x + pixels, y + 6), new PointF(x, y + 6) };
            var half = new[] { new PointF(x, y), new PointF(x + pixels / 2, y), new PointF(x + pixels / 2, y + 6), new PointF(x, y + 6) };
            canvas.DrawScreenArea(new[] { bar }, pen, white, DrawingLevel.LevelFour, PenBrushDrawingOrder.BrushFirst);
            canvas.DrawScreenArea(new[] { half }, pen, black, DrawingLevel.LevelFour, PenBrushDrawingOrder.BrushFirst);
            var font = new GeoFont("Arial", 8);
            SizeF size = canvas.MeasureText(text, font);
            canvas.DrawTextWithScreenCoordinate(text, font, black, x + pixels - size.Width / 2, y - size.Height - 1, DrawingLevel.LabelLevel);
        }

        /// <summary>The largest 1, 2 or 5 × 10^n not above <paramref name="value"/>.</summary>
        private static double NiceNumber(double value)
        {
            double power = Math.Pow(10, Math.Floor(Math.Log10(value)));
            double first = value / power;
            return (first >= 5 ? 5 : first >= 2 ? 2 : 1) * power;
        }
    }

    /// <summary>One row of a legend: a sample drawn with <see cref="ImageStyle"/>, then the text of <see cref="TextStyle"/>.</summary>
    public class LegendItem
    {
        private float? _width;

        public Style ImageStyle { get; set; }

        /// <summary>Its TextColumnName is the text shown.</summary>
        public TextStyle TextStyle { get; set; }

        public float Height { get; set; } = 22;

        /// <summary>The width of the text unless set.</summary>
        public float Width
        {
            get => _width ?? MeasureText().Width;
            set => _width = value;
        }

        public float ImageWidth { get; set; } = 16;

        public float ImageHeight { get; set; } = 16;

        public float ImageLeftPadding { get; set; } = 4;

        public float ImageRightPadding { get; set; } = 4;

        public float TextLeftPadding { get; set; } = 2;

        internal void Draw(GeoCanvas canvas, float left, float top)
        {
            var box = new RectangleF(left + ImageLeftPadding, top + (Height - ImageHeight) / 2, ImageWidth, ImageHeight);
            if (ImageStyle != null)
            {
                ImageStyle.Draw(SampleFeatures(canvas, box), canvas, new Collection<SimpleCandidate>(), new Collection<SimpleCandidate>());
            }

            if (TextStyle?.TextColumnName != null && TextStyle.Font != null && TextStyle.TextSolidBrush != null)
            {
                SizeF size = canvas.MeasureText(TextStyle.TextColumnName, TextStyle.Font);
                canvas.DrawTextWithScreenCoordinate(TextStyle.TextColumnName, TextStyle.Font, TextStyle.TextSolidBrush,
                    box.Right + ImageRightPadding + TextLeftPadding, top + (Height - size.Height) / 2, DrawingLevel.LabelLevel);
            }
        }

        /// <summary>A square, a line across it and its centre point, in world coordinates.</summary>
        private static Feature[] SampleFeatures(GeoCanvas canvas, RectangleF box)
        {
            PointShape ul = canvas.ToWorld(box.Left + 1, box.Top + 1), lr = canvas.ToWorld(box.Right - 1, box.Bottom - 1);
            PointShape l = canvas.ToWorld(box.Left, box.Top + box.Height / 2), r = canvas.ToWorld(box.Right, box.Top + box.Height / 2);
            PointShape c = canvas.ToWorld(box.Left + box.Width / 2, box.Top + box.Height / 2);
            return new[]
            {
                new Feature(new RectangleShape(ul, lr)),
                new Feature(new LineShape(new[] { new Vertex(l), new Vertex(r) })),
                new Feature(c),
            };
        }

        private SizeF MeasureText()
        {
            if (TextStyle?.TextColumnName == null || TextStyle.Font == null)
            {
                return SizeF.Empty;
            }

            using (var bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font f = TextStyle.Font.ToFont())
            {
                return g.MeasureString(TextStyle.TextColumnName, f);
            }
        }
    }

    /// <summary>A box listing <see cref="LegendItems"/> top to bottom.</summary>
    public class LegendAdornmentLayer : AdornmentLayer
    {
        public LegendAdornmentLayer()
        {
            BackgroundMask = AreaStyles.CreateSimpleAreaStyle(GeoColor.StandardColors.White, GeoColor.StandardColors.Black);
        }

        public GeoCollection<LegendItem> LegendItems { get; } = new GeoCollection<LegendItem>();

        protected override void DrawCore(GeoCanvas canvas, Collection<SimpleCandidate> labelsInAllLayers)
        {
            ScreenPointF at = GetDrawingLocation(canvas, Width, Height);
            DrawMask(canvas, new RectangleF(at.X, at.Y, Width, Height));
            float top = at.Y + 1;
            foreach (LegendItem item in LegendItems)
            {
                item.Draw(canvas, at.X, top);
                top += item.Height;
            }
        }
    }
}
