// Stand-in for ThinkGeo MapSuite Core: colours, pens, brushes, fonts and images, thin wrappers over System.Drawing.
namespace ThinkGeo.MapSuite.Core
{
    using System;
    using System.Drawing;
    using System.IO;

    public enum DrawingLevel { LevelOne, LevelTwo, LevelThree, LevelFour, LabelLevel }

    public enum DrawingQuality { Default, HighQuality, HighSpeed }

    public enum DrawingExceptionMode { Default, DrawException, ThrowException }

    public enum MapResizeMode { PreserveScale, PreserveScaleAndCenter, CurrentExtentCenter, PreserveExtent }

    public enum PenBrushDrawingOrder { BrushFirst, PenFirst }

    public enum PointSymbolType { Circle, Square, Triangle, Cross, Star, Diamond }

    /// <summary>An ARGB colour.</summary>
    public struct GeoColor
    {
        public GeoColor(int alpha, int red, int green, int blue)
        {
            AlphaComponent = (byte)alpha;
            RedComponent = (byte)red;
            GreenComponent = (byte)green;
            BlueComponent = (byte)blue;
        }

        public GeoColor(int red, int green, int blue) : this(255, red, green, blue)
        {
        }

        public static StandardColors StandardColors { get; } = new StandardColors();

        public static SimpleColors SimpleColors { get; } = new SimpleColors();

        public byte AlphaComponent { get; }

        public byte RedComponent { get; }

        public byte GreenComponent { get; }

        public byte BlueComponent { get; }

        public static GeoColor FromArgb(int alpha, int red, int green, int blue) => new GeoColor(alpha, red, green, blue);

        /// <summary>The colour with another alpha.</summary>
        public static GeoColor FromArgb(int alpha, GeoColor baseColor) =>
            new GeoColor(alpha, baseColor.RedComponent, baseColor.GreenComponent, baseColor.BlueComponent);

        internal static GeoColor FromColor(Color c) => new GeoColor(c.A, c.R, c.G, c.B);

        internal Color ToColor() => Color.FromArgb(AlphaComponent, RedComponent, GreenComponent, BlueComponent);
    }

    /// <summary>Named colours (the .NET named colours).</summary>
    public class StandardColors
    {
        /// <summary>
        /// This stub offers only these named colours; ThinkGeo's StandardColors has the whole set
        /// of .NET named colours, so code that uses any other name will not compile against this
        /// stub.
        /// </summary>
        public GeoColor Bisque => GeoColor.FromColor(Color.Bisque);
        public GeoColor Black => GeoColor.FromColor(Color.Black);
        public GeoColor Blue => GeoColor.FromColor(Color.Blue);
        public GeoColor BlueViolet => GeoColor.FromColor(Color.BlueViolet);
        public GeoColor Cyan => GeoColor.FromColor(Color.Cyan);
        public GeoColor DarkGoldenrod => GeoColor.FromColor(Color.DarkGoldenrod);
        public GeoColor DarkGreen => GeoColor.FromColor(Color.DarkGreen);
        public GeoColor DarkRed => GeoColor.FromColor(Color.DarkRed);
        public GeoColor DarkSalmon => GeoColor.FromColor(Color.DarkSalmon);
        public GeoColor Firebrick => GeoColor.FromColor(Color.Firebrick);
        public GeoColor Gray => GeoColor.FromColor(Color.Gray);
        public GeoColor Green => GeoColor.FromColor(Color.Green);
        public GeoColor GreenYellow => GeoColor.FromColor(Color.GreenYellow);
        public GeoColor HotPink => GeoColor.FromColor(Color.HotPink);
        public GeoColor LightBlue => GeoColor.FromColor(Color.LightBlue);
        public GeoColor LightCoral => GeoColor.FromColor(Color.LightCoral);
        public GeoColor Orange => GeoColor.FromColor(Color.Orange);
        public GeoColor OrangeRed => GeoColor.FromColor(Color.OrangeRed);
        public GeoColor PaleGoldenrod => GeoColor.FromColor(Color.PaleGoldenrod);
        public GeoColor Red => GeoColor.FromColor(Color.Red);
        public GeoColor SlateGray => GeoColor.FromColor(Color.SlateGray);
        public GeoColor SteelBlue => GeoColor.FromColor(Color.SteelBlue);
        public GeoColor Transparent => new GeoColor(0, 255, 255, 255);
        public GeoColor White => GeoColor.FromColor(Color.White);
        public GeoColor Yellow => GeoColor.FromColor(Color.Yellow);
    }

    /// <summary>A small palette of plain colours.</summary>
    public class SimpleColors
    {
        public GeoColor Black => new GeoColor(0, 0, 0);
        public GeoColor DarkGreen => new GeoColor(0, 128, 0);
        public GeoColor DarkRed => new GeoColor(128, 0, 0);
        public GeoColor DarkYellow => new GeoColor(128, 128, 0);
        public GeoColor Green => new GeoColor(0, 255, 0);
        public GeoColor Red => new GeoColor(255, 0, 0);
        public GeoColor Transparent => new GeoColor(0, 255, 255, 255);
        public GeoColor Yellow => new GeoColor(255, 255, 0);
    }

    /// <summary>A pen: colour and width in pixels.</summary>
    public class GeoPen
    {
        public GeoPen() : this(GeoColor.StandardColors.Black, 1)
        {
        }

        public GeoPen(GeoColor color) : this(color, 1)
        {
        }

        public GeoPen(GeoColor color, float width)
        {
            Color = color;
            Width = width;
        }

        public GeoColor Color { get; set; }

        public float Width { get; set; }

        /// <summary>Round line ends and joins.</summary>
        public bool RoundCap { get; set; }

        internal Pen ToPen()
        {
            var pen = new Pen(Color.ToColor(), Width);
            if (RoundCap)
            {
                pen.StartCap = pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
                pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
            }

            return pen;
        }
    }

    /// <summary>Base of the brushes.</summary>
    public abstract class GeoBrush
    {
        internal abstract Brush ToBrush(RectangleF bounds);
    }

    /// <summary>A one-colour brush.</summary>
    public class GeoSolidBrush : GeoBrush
    {
        public GeoSolidBrush() : this(GeoColor.StandardColors.Transparent)
        {
        }

        public GeoSolidBrush(GeoColor color)
        {
            Color = color;
        }

        public GeoColor Color { get; set; }

        internal override Brush ToBrush(RectangleF bounds) => new SolidBrush(Color.ToColor());
    }

    /// <summary>A two-colour gradient over the filled shape's bounds.</summary>
    public class GeoLinearGradientBrush : GeoBrush
    {
        public GeoLinearGradientBrush(GeoColor startColor, GeoColor endColor, float angle)
        {
            StartColor = startColor;
            EndColor = endColor;
            Angle = angle;
        }

        public GeoColor StartColor { get; set; }

        public GeoColor EndColor { get; set; }

        public float Angle { get; set; }

        internal override Brush ToBrush(RectangleF bounds) => bounds.Width <= 0 || bounds.Height <= 0
            ? (Brush)new SolidBrush(StartColor.ToColor())
            : new System.Drawing.Drawing2D.LinearGradientBrush(bounds, StartColor.ToColor(), EndColor.ToColor(), Angle);
    }

    /// <summary>A font name, size in points and style.</summary>
    public class GeoFont
    {
        public GeoFont() : this("Arial", 9)
        {
        }

        public GeoFont(string fontName, float size) : this(fontName, size, FontStyle.Regular)
        {
        }

        public GeoFont(string fontName, float size, FontStyle style)
        {
            FontName = fontName;
            Size = size;
            Style = style;
        }

        public string FontName { get; }

        public float Size { get; }

        public FontStyle Style { get; }

        internal Font ToFont() => new Font(FontName, Size, Style);
    }

    /// <summary>A raster image held as a GDI+ bitmap.</summary>
    public class GeoImage : IDisposable
    {
        /// <summary>Reads the image from the start of the stream.</summary>
        public GeoImage(Stream imageStream)
        {
            if (imageStream.CanSeek)
            {
                imageStream.Seek(0, SeekOrigin.Begin);
            }

            using (var loaded = new Bitmap(imageStream))
            {
                Bitmap = new Bitmap(loaded);
            }
        }

        public GeoImage(string imagePathFilename)
        {
            using (var loaded = new Bitmap(imagePathFilename))
            {
                Bitmap = new Bitmap(loaded);
            }
        }

        public GeoImage(int width, int height)
        {
            Bitmap = new Bitmap(width, height);
        }

        /// <summary>The pixels.</summary>
        public Bitmap Bitmap { get; }

        public int GetWidth() => Bitmap.Width;

        public int GetHeight() => Bitmap.Height;

        public void Dispose() => Bitmap.Dispose();
    }
}
