// Stand-in for ThinkGeo MapSuite Core: the drawing canvas. GdiPlusGeoCanvas draws with System.Drawing into a Bitmap
// (or a GeoImage); drawing calls are queued by DrawingLevel and painted bottom level first at EndDrawing.
namespace ThinkGeo.MapSuite.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Linq;
    using NetTopologySuite.Geometries;
    using Point = NetTopologySuite.Geometries.Point;

    /// <summary>A label placed on the canvas (used by the label rules).</summary>
    public class SimpleCandidate
    {
        public SimpleCandidate(string originalText, RectangleF screenArea)
        {
            OriginalText = originalText;
            ScreenArea = screenArea;
        }

        public string OriginalText { get; }

        /// <summary>The pixels the label covers.</summary>
        public RectangleF ScreenArea { get; }
    }

    /// <summary>A surface that draws world shapes and screen images for one extent.</summary>
    public abstract class GeoCanvas
    {
        public float Width { get; protected set; }

        public float Height { get; protected set; }

        /// <summary>The extent being drawn, fitted to the image's aspect ratio.</summary>
        public RectangleShape CurrentWorldExtent { get; protected set; }

        public GeographyUnit MapUnit { get; protected set; }

        public double CurrentScale => ExtentHelper.GetScale(CurrentWorldExtent, Width, MapUnit);

        public DrawingQuality DrawingQuality { get; set; }

        /// <summary>Starts drawing on <paramref name="nativeImage"/> (a Bitmap or a GeoImage).</summary>
        public void BeginDrawing(object nativeImage, RectangleShape worldExtent, GeographyUnit drawingMapUnit)
        {
            MapUnit = drawingMapUnit;
            BeginDrawingCore(nativeImage);
            CurrentWorldExtent = ExtentHelper.GetDrawingExtent(worldExtent, Width, Height);
        }

        public void EndDrawing()
        {
            EndDrawingCore();
        }

        protected abstract void BeginDrawingCore(object nativeImage);

        protected abstract void EndDrawingCore();

        /// <summary>Paints what has been queued so far, bottom level first.</summary>
        internal abstract void Flush();

        public void DrawArea(AreaBaseShape shape, GeoPen outlinePen, DrawingLevel drawingLevel) =>
            DrawGeometry(shape.ToGeometry(), outlinePen, null, drawingLevel, PenBrushDrawingOrder.BrushFirst);

        public void DrawLine(Feature feature, GeoPen linePen, DrawingLevel drawingLevel) =>
            DrawGeometry(feature.Geometry, linePen, null, drawingLevel, PenBrushDrawingOrder.BrushFirst);

        /// <summary>An ellipse <paramref name="width"/> × <paramref name="height"/> pixels centred on a world point.</summary>
        public void DrawEllipse(PointShape center, float width, float height, GeoBrush fillBrush, DrawingLevel drawingLevel) =>
            DrawScreenEllipse(ToScreen(center.X, center.Y), width, height, null, fillBrush, drawingLevel);

        /// <summary>Draws an image scaled to <paramref name="widthInScreen"/> × <paramref name="heightInScreen"/>, centred on a screen point, rotated by degrees.</summary>
        public abstract void DrawScreenImage(GeoImage image, float centerXInScreen, float centerYInScreen, float widthInScreen, float heightInScreen, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle);

        public void DrawScreenImageWithoutScaling(GeoImage image, float centerXInScreen, float centerYInScreen, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle) =>
            DrawScreenImage(image, centerXInScreen, centerYInScreen, image.GetWidth(), image.GetHeight(), drawingLevel, xOffset, yOffset, rotateAngle);

        /// <summary>Text with its upper-left corner at a screen point.</summary>
        public abstract void DrawTextWithScreenCoordinate(string text, GeoFont font, GeoBrush fillBrush, float upperLeftX, float upperLeftY, DrawingLevel drawingLevel);

        public abstract SizeF MeasureText(string text, GeoFont font);

        /// <summary>World to screen pixels for the current extent.</summary>
        public PointF ToScreen(double worldX, double worldY)
        {
            ScreenPointF p = ExtentHelper.ToScreenCoordinate(CurrentWorldExtent, worldX, worldY, Width, Height);
            return new PointF(p.X, p.Y);
        }

        public PointShape ToWorld(float screenX, float screenY) =>
            ExtentHelper.ToWorldCoordinate(CurrentWorldExtent, screenX, screenY, Width, Height);

        internal abstract void DrawWorldImage(GeoImage image, RectangleShape imageExtent, DrawingLevel drawingLevel, ImageAttributes attributes);

        internal abstract void DrawScreenArea(IList<PointF[]> rings, GeoPen pen, GeoBrush brush, DrawingLevel drawingLevel, PenBrushDrawingOrder order);

        internal abstract void DrawScreenLine(PointF[] points, GeoPen pen, DrawingLevel drawingLevel);

        internal abstract void DrawScreenEllipse(PointF center, float width, float height, GeoPen pen, GeoBrush brush, DrawingLevel drawingLevel);

        /// <summary>Draws any geometry: areas filled and outlined, lines stroked, points as 4-pixel dots.</summary>
        internal void DrawGeometry(Geometry g, GeoPen pen, GeoBrush brush, DrawingLevel level, PenBrushDrawingOrder order)
        {
            // Far outside the view GDI+ overflows: big shapes are cut to the view grown threefold.
            Envelope view = CurrentWorldExtent.Envelope;
            view.ExpandBy(view.Width, view.Height);
            if ((g is Polygon || g is LineString) && !view.Contains(g.EnvelopeInternal))
            {
                g = Clip(g, view);
            }

            for (int i = 0; i < g.NumGeometries; i++)
            {
                Geometry part = g.GetGeometryN(i);
                if ((part is Polygon || part is LineString) && part != g && !view.Contains(part.EnvelopeInternal))
                {
                    DrawGeometry(Clip(part, view), pen, brush, level, order);
                    continue;
                }

                switch (part)
                {
                    case Polygon p when !p.IsEmpty:
                        var rings = new List<PointF[]> { ToScreen(p.ExteriorRing.Coordinates) };
                        rings.AddRange(p.InteriorRings.Select(r => ToScreen(r.Coordinates)));
                        DrawScreenArea(rings, pen, brush, level, order);
                        break;
                    case LineString l when l.NumPoints > 1:
                        if (pen != null)
                        {
                            DrawScreenLine(ToScreen(l.Coordinates), pen, level);
                        }

                        break;
                    case Point pt when !pt.IsEmpty:
                        DrawScreenEllipse(ToScreen(pt.X, pt.Y), 4, 4, pen, brush, level);
                        break;
                    case GeometryCollection gc when !(gc is MultiPoint || gc is MultiLineString || gc is MultiPolygon):
                        DrawGeometry(gc, pen, brush, level, order);
                        break;
                }
            }
        }

        private static Geometry Clip(Geometry g, Envelope view)
        {
            try
            {
                return g.Intersection(Nts.Factory.ToGeometry(view));
            }
            catch (Exception)
            {
                // An invalid polygon cannot be cut; draw it whole.
                return g;
            }
        }

        private PointF[] ToScreen(Coordinate[] cs) => cs.Select(c => ToScreen(c.X, c.Y)).ToArray();
    }

    /// <summary>Draws with GDI+ into a Bitmap or a GeoImage.</summary>
    public class GdiPlusGeoCanvas : GeoCanvas
    {
        private readonly List<Action<Graphics>>[] _levels = Enumerable.Range(0, 5).Select(i => new List<Action<Graphics>>()).ToArray();
        private Bitmap _image;

        protected override void BeginDrawingCore(object nativeImage)
        {
            _image = nativeImage as Bitmap ?? (nativeImage as GeoImage)?.Bitmap
                ?? throw new ArgumentException("The native image must be a Bitmap or a GeoImage.", nameof(nativeImage));
            Width = _image.Width;
            Height = _image.Height;
            foreach (List<Action<Graphics>> level in _levels)
            {
                level.Clear();
            }
        }

        protected override void EndDrawingCore() => Flush();

        internal override void Flush()
        {
            using (Graphics g = Graphics.FromImage(_image))
            {
                g.SmoothingMode = DrawingQuality == DrawingQuality.HighSpeed ? SmoothingMode.HighSpeed : SmoothingMode.AntiAlias;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                foreach (List<Action<Graphics>> level in _levels)
                {
                    foreach (Action<Graphics> draw in level)
                    {
                        draw(g);
                    }

                    level.Clear();
                }
            }
        }

        public override void DrawScreenImage(GeoImage image, float centerXInScreen, float centerYInScreen, float widthInScreen, float heightInScreen, DrawingLevel drawingLevel, float xOffset, float yOffset, float rotateAngle)
        {
            Bitmap bitmap = image.Bitmap;
            Add(drawingLevel, g =>
            {
                GraphicsState state = g.Save();
                g.TranslateTransform(centerXInScreen + xOffset, centerYInScreen + yOffset);
                g.RotateTransform(rotateAngle);
                g.DrawImage(bitmap, -widthInScreen / 2, -heightInScreen / 2, widthInScreen, heightInScreen);
                g.Restore(state);
            });
        }

        public override void DrawTextWithScreenCoordinate(string text, GeoFont font, GeoBrush fillBrush, float upperLeftX, float upperLeftY, DrawingLevel drawingLevel)
        {
            if (string.IsNullOrEmpty(text) || font == null || fillBrush == null)
            {
                return;
            }

            Add(drawingLevel, g =>
            {
                using (Font f = font.ToFont())
                using (Brush b = fillBrush.ToBrush(new RectangleF(upperLeftX, upperLeftY, 1, 1)))
                {
                    g.DrawString(text, f, b, upperLeftX, upperLeftY);
                }
            });
        }

        public override SizeF MeasureText(string text, GeoFont font)
        {
            using (var bitmap = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font f = font.ToFont())
            {
                return g.MeasureString(text ?? string.Empty, f);
            }
        }

        internal override void DrawWorldImage(GeoImage image, RectangleShape imageExtent, DrawingLevel drawingLevel, ImageAttributes attributes)
        {
            PointF ul = ToScreen(imageExtent.UpperLeftPoint.X, imageExtent.UpperLeftPoint.Y);
            PointF lr = ToScreen(imageExtent.LowerRightPoint.X, imageExtent.LowerRightPoint.Y);
            Bitmap bitmap = image.Bitmap;
            Add(drawingLevel, g =>
            {
                var dest = Rectangle.Round(RectangleF.FromLTRB(ul.X, ul.Y, lr.X, lr.Y));
                g.DrawImage(bitmap, dest, 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, attributes);
            });
        }

        internal override void DrawScreenArea(IList<PointF[]> rings, GeoPen pen, GeoBrush brush, DrawingLevel drawingLevel, PenBrushDrawingOrder order)
        {
            Add(drawingLevel, g =>
            {
                using (var path = new GraphicsPath(FillMode.Alternate))
                {
                    foreach (PointF[] ring in rings.Where(r => r.Length > 2))
                    {
                        path.AddPolygon(ring);
                    }

                    if (pen != null && order == PenBrushDrawingOrder.PenFirst)
                    {
                        Stroke(g, pen, path);
                    }

                    if (brush != null)
                    {
                        using (Brush b = brush.ToBrush(path.GetBounds()))
                        {
                            g.FillPath(b, path);
                        }
                    }

                    if (pen != null && order == PenBrushDrawingOrder.BrushFirst)
                    {
                        Stroke(g, pen, path);
                    }
                }
            });
        }

        internal override void DrawScreenLine(PointF[] points, GeoPen pen, DrawingLevel drawingLevel)
        {
            Add(drawingLevel, g =>
            {
                using (Pen p = pen.ToPen())
                {
                    g.DrawLines(p, points);
                }
            });
        }

        internal override void DrawScreenEllipse(PointF center, float width, float height, GeoPen pen, GeoBrush brush, DrawingLevel drawingLevel)
        {
            Add(drawingLevel, g =>
            {
                var r = new RectangleF(center.X - width / 2, center.Y - height / 2, width, height);
                if (brush != null)
                {
                    using (Brush b = brush.ToBrush(r))
                    {
                        g.FillEllipse(b, r);
                    }
                }

                if (pen != null)
                {
                    using (Pen p = pen.ToPen())
                    {
                        g.DrawEllipse(p, r);
                    }
                }
            });
        }

        private static void Stroke(Graphics g, GeoPen pen, GraphicsPath path)
        {
            using (Pen p = pen.ToPen())
            {
                g.DrawPath(p, path);
            }
        }

        private void Add(DrawingLevel level, Action<Graphics> draw) => _levels[(int)level].Add(draw);
    }
}
