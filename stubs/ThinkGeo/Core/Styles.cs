// Stand-in for ThinkGeo MapSuite Core: styles. Each draws plainly on a GeoCanvas with System.Drawing: areas filled
// and outlined, lines with outer/inner/centre pens, point symbols or images, text labels, and value/class-break
// styles that pick a sub-style per feature.
namespace ThinkGeo.MapSuite.Core
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using NetTopologySuite.Geometries;
    using Point = NetTopologySuite.Geometries.Point;
    using NetTopologySuite.LinearReferencing;

    public enum LabelDuplicateRule { OneDuplicateLabelPerQuadrant, NoDuplicateLabels, UnlimitedDuplicateLabels }

    public enum LabelOverlappingRule { NoOverlapping, AllowOverlapping }

    public enum PointPlacement { Center, CenterLeft, CenterRight, LowerCenter, LowerLeft, LowerRight, UpperCenter, UpperLeft, UpperRight }

    /// <summary>Base of the styles: <see cref="Draw"/> calls <see cref="DrawCore"/> when the style is active.</summary>
    public abstract class Style
    {
        public string Name { get; set; }

        public bool IsActive { get; set; } = true;

        public void Draw(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            if (IsActive)
            {
                DrawCore(features, canvas, labelsInThisLayer ?? new Collection<SimpleCandidate>(), labelsInAllLayers ?? new Collection<SimpleCandidate>());
            }
        }

        /// <summary>The columns the style reads, fetched with the features.</summary>
        public Collection<string> GetRequiredColumnNames() => new Collection<string>(GetRequiredColumnNamesCore().Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList());

        protected abstract void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers);

        protected virtual IEnumerable<string> GetRequiredColumnNamesCore() => Enumerable.Empty<string>();

        /// <summary>The parts of a geometry of the given kind (collections walked).</summary>
        internal static IEnumerable<Geometry> Parts<T>(Geometry g) where T : Geometry
        {
            for (int i = 0; i < g.NumGeometries; i++)
            {
                Geometry part = g.GetGeometryN(i);
                if (part is T && !part.IsEmpty)
                {
                    yield return part;
                }
                else if (part is GeometryCollection && part != g)
                {
                    foreach (Geometry inner in Parts<T>(part))
                    {
                        yield return inner;
                    }
                }
            }
        }

        internal static bool Visible(GeoPen pen) => pen != null && pen.Color.AlphaComponent > 0 && pen.Width > 0;

        internal static bool Visible(GeoSolidBrush brush) => brush != null && brush.Color.AlphaComponent > 0;
    }

    /// <summary>Fills and outlines polygons.</summary>
    public class AreaStyle : Style
    {
        public AreaStyle() : this(new GeoPen(GeoColor.StandardColors.Transparent), new GeoSolidBrush(), PenBrushDrawingOrder.BrushFirst)
        {
        }

        public AreaStyle(GeoSolidBrush fillSolidBrush) : this(new GeoPen(GeoColor.StandardColors.Transparent), fillSolidBrush, PenBrushDrawingOrder.BrushFirst)
        {
        }

        public AreaStyle(GeoPen outlinePen, GeoSolidBrush fillSolidBrush) : this(outlinePen, fillSolidBrush, PenBrushDrawingOrder.BrushFirst)
        {
        }

        public AreaStyle(GeoPen outlinePen, GeoSolidBrush fillSolidBrush, PenBrushDrawingOrder penBrushDrawingOrder)
        {
            OutlinePen = outlinePen;
            FillSolidBrush = fillSolidBrush;
            PenBrushDrawingOrder = penBrushDrawingOrder;
        }

        public GeoPen OutlinePen { get; set; }

        public GeoSolidBrush FillSolidBrush { get; set; }

        /// <summary>Used instead of <see cref="FillSolidBrush"/> when set (e.g. a gradient).</summary>
        public GeoBrush FillCustomBrush { get; set; }

        public PenBrushDrawingOrder PenBrushDrawingOrder { get; set; }

        public Collection<AreaStyle> CustomAreaStyles { get; } = new Collection<AreaStyle>();

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            GeoPen pen = Visible(OutlinePen) ? OutlinePen : null;
            GeoBrush brush = FillCustomBrush ?? (Visible(FillSolidBrush) ? FillSolidBrush : null);
            List<Feature> list = features.ToList();
            if (pen != null || brush != null)
            {
                foreach (Feature f in list)
                {
                    foreach (Geometry p in Parts<Polygon>(f.Geometry))
                    {
                        canvas.DrawGeometry(p, pen, brush, DrawingLevel.LevelOne, PenBrushDrawingOrder);
                    }
                }
            }

            foreach (AreaStyle s in CustomAreaStyles)
            {
                s.Draw(list, canvas, labelsInThisLayer, labelsInAllLayers);
            }
        }
    }

    /// <summary>Strokes lines with up to three pens (outer, inner, centre), bottom to top.</summary>
    public class LineStyle : Style
    {
        public LineStyle() : this(new GeoPen(GeoColor.StandardColors.Transparent))
        {
        }

        public LineStyle(GeoPen outerPen) : this(outerPen, new GeoPen(GeoColor.StandardColors.Transparent))
        {
        }

        public LineStyle(GeoPen outerPen, GeoPen innerPen) : this(outerPen, innerPen, new GeoPen(GeoColor.StandardColors.Transparent))
        {
        }

        public LineStyle(GeoPen outerPen, GeoPen innerPen, GeoPen centerPen)
        {
            OuterPen = outerPen;
            InnerPen = innerPen;
            CenterPen = centerPen;
        }

        public GeoPen OuterPen { get; set; }

        public GeoPen InnerPen { get; set; }

        public GeoPen CenterPen { get; set; }

        public Collection<LineStyle> CustomLineStyles { get; } = new Collection<LineStyle>();

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            List<Feature> list = features.ToList();
            var pens = new[] { OuterPen, InnerPen, CenterPen };
            for (int i = 0; i < pens.Length; i++)
            {
                if (!Visible(pens[i]))
                {
                    continue;
                }

                foreach (Feature f in list)
                {
                    foreach (Geometry l in Parts<LineString>(f.Geometry))
                    {
                        canvas.DrawGeometry(l, pens[i], null, (DrawingLevel)i, PenBrushDrawingOrder.BrushFirst);
                    }
                }
            }

            foreach (LineStyle s in CustomLineStyles)
            {
                s.Draw(list, canvas, labelsInThisLayer, labelsInAllLayers);
            }
        }
    }

    /// <summary>Draws points as a symbol (brush, pen, size in pixels) or as an image.</summary>
    public class PointBaseStyle : Style
    {
        public PointSymbolType SymbolType { get; set; }

        public GeoSolidBrush SymbolSolidBrush { get; set; }

        public GeoPen SymbolPen { get; set; }

        public float SymbolSize { get; set; }

        /// <summary>Drawn instead of the symbol when set.</summary>
        public GeoImage Image { get; set; }

        public Collection<PointStyle> CustomPointStyles { get; } = new Collection<PointStyle>();

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            List<Feature> list = features.ToList();
            GeoPen pen = Visible(SymbolPen) ? SymbolPen : null;
            GeoSolidBrush brush = Visible(SymbolSolidBrush) ? SymbolSolidBrush : null;
            if (Image != null || pen != null || brush != null)
            {
                foreach (Feature f in list)
                {
                    foreach (Point p in Parts<Point>(f.Geometry).Cast<Point>())
                    {
                        PointF c = canvas.ToScreen(p.X, p.Y);
                        if (Image != null)
                        {
                            canvas.DrawScreenImageWithoutScaling(Image, c.X, c.Y, DrawingLevel.LevelFour, 0, 0, 0);
                        }
                        else
                        {
                            DrawSymbol(canvas, c, pen, brush);
                        }
                    }
                }
            }

            foreach (PointStyle s in CustomPointStyles)
            {
                s.Draw(list, canvas, labelsInThisLayer, labelsInAllLayers);
            }
        }

        private void DrawSymbol(GeoCanvas canvas, PointF c, GeoPen pen, GeoSolidBrush brush)
        {
            float r = SymbolSize / 2;
            PointF[] shape;
            switch (SymbolType)
            {
                case PointSymbolType.Circle:
                    canvas.DrawScreenEllipse(c, SymbolSize, SymbolSize, pen, brush, DrawingLevel.LevelFour);
                    return;
                case PointSymbolType.Square:
                    shape = new[] { P(c, -r, -r), P(c, r, -r), P(c, r, r), P(c, -r, r) };
                    break;
                case PointSymbolType.Triangle:
                    shape = new[] { P(c, 0, -r), P(c, r, r), P(c, -r, r) };
                    break;
                case PointSymbolType.Diamond:
                    shape = new[] { P(c, 0, -r), P(c, r, 0), P(c, 0, r), P(c, -r, 0) };
                    break;
                case PointSymbolType.Cross:
                    float t = r / 3;
                    shape = new[]
                    {
                        P(c, -t, -r), P(c, t, -r), P(c, t, -t), P(c, r, -t), P(c, r, t), P(c, t, t),
                        P(c, t, r), P(c, -t, r), P(c, -t, t), P(c, -r, t), P(c, -r, -t), P(c, -t, -t),
                    };
                    break;
                default:
                    shape = Enumerable.Range(0, 10).Select(i =>
                    {
                        double a = -Math.PI / 2 + i * Math.PI / 5;
                        double d = i % 2 == 0 ? r : r / 2.5;
                        return P(c, (float)(d * Math.Cos(a)), (float)(d * Math.Sin(a)));
                    }).ToArray();
                    break;
            }

            canvas.DrawScreenArea(new[] { shape }, pen, brush, DrawingLevel.LevelFour, PenBrushDrawingOrder.BrushFirst);
        }

        private static PointF P(PointF c, float dx, float dy) => new PointF(c.X + dx, c.Y + dy);
    }

    /// <summary>A point style.</summary>
    public class PointStyle : PointBaseStyle
    {
        public PointStyle()
        {
            SymbolSolidBrush = new GeoSolidBrush();
            SymbolPen = new GeoPen(GeoColor.StandardColors.Transparent);
        }

        public PointStyle(PointSymbolType symbolType, GeoSolidBrush symbolSolidBrush, GeoPen symbolPen, float symbolSize)
        {
            SymbolType = symbolType;
            SymbolSolidBrush = symbolSolidBrush;
            SymbolPen = symbolPen;
            SymbolSize = symbolSize;
        }

        public PointStyle(GeoImage image) : this()
        {
            Image = image;
        }
    }

    /// <summary>Labels features with the value of <see cref="TextColumnName"/>.</summary>
    public class TextStyle : Style
    {
        public TextStyle() : this(null, new GeoFont(), new GeoSolidBrush(GeoColor.StandardColors.Black))
        {
        }

        public TextStyle(string textColumnName, GeoFont textFont, GeoSolidBrush textSolidBrush)
        {
            TextColumnName = textColumnName;
            Font = textFont;
            TextSolidBrush = textSolidBrush;
        }

        public string TextColumnName { get; set; }

        public GeoFont Font { get; set; }

        public GeoSolidBrush TextSolidBrush { get; set; }

        /// <summary>Pixels to the right.</summary>
        public float XOffsetInPixel { get; set; }

        /// <summary>Pixels upwards.</summary>
        public float YOffsetInPixel { get; set; }

        public PointPlacement PointPlacement { get; set; }

        public LabelDuplicateRule DuplicateRule { get; set; }

        public LabelOverlappingRule OverlappingRule { get; set; }

        /// <summary>Kept for the callers; labels are not thinned by grid.</summary>
        public int GridSize { get; set; }

        /// <summary>Kept for the callers; line labels sit at the middle of the line.</summary>
        public bool FittingLineInScreen { get; set; }

        protected override IEnumerable<string> GetRequiredColumnNamesCore() => new[] { TextColumnName };

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            if (string.IsNullOrEmpty(TextColumnName) || Font == null || TextSolidBrush == null)
            {
                return;
            }

            foreach (Feature f in features)
            {
                if (!f.ColumnValues.TryGetValue(TextColumnName, out string text) || string.IsNullOrEmpty(text))
                {
                    continue;
                }

                Coordinate anchor = Anchor(f.Geometry);
                if (anchor == null)
                {
                    continue;
                }

                PointF p = canvas.ToScreen(anchor.X, anchor.Y);
                SizeF size = canvas.MeasureText(text, Font);
                var area = new RectangleF(Place(p, size), size);
                area.Offset(XOffsetInPixel, -YOffsetInPixel);
                if (!area.IntersectsWith(new RectangleF(0, 0, canvas.Width, canvas.Height)))
                {
                    continue;
                }

                if (OverlappingRule == LabelOverlappingRule.NoOverlapping && labelsInAllLayers.Any(l => l.ScreenArea.IntersectsWith(area)))
                {
                    continue;
                }

                // Only NoDuplicateLabels is enforced in this stub, so OneDuplicateLabelPerQuadrant
                // draws repeated text as freely as UnlimitedDuplicateLabels does, unlike ThinkGeo,
                // which keeps at most one label with the same text in each quadrant of the map.
                if (DuplicateRule == LabelDuplicateRule.NoDuplicateLabels && labelsInAllLayers.Any(l => l.OriginalText == text))
                {
                    continue;
                }

                canvas.DrawTextWithScreenCoordinate(text, Font, TextSolidBrush, area.X, area.Y, DrawingLevel.LabelLevel);
                var candidate = new SimpleCandidate(text, area);
                labelsInThisLayer.Add(candidate);
                if (!ReferenceEquals(labelsInThisLayer, labelsInAllLayers))
                {
                    labelsInAllLayers.Add(candidate);
                }
            }
        }

        /// <summary>Where a label goes: the point, the middle of a line, or a point inside an area.</summary>
        private static Coordinate Anchor(Geometry g)
        {
            Geometry first = Parts<Polygon>(g).FirstOrDefault() ?? Parts<LineString>(g).FirstOrDefault() ?? Parts<Point>(g).FirstOrDefault();
            switch (first)
            {
                case Polygon p: return p.InteriorPoint.Coordinate;
                case LineString l: return new LengthIndexedLine(l).ExtractPoint(l.Length / 2);
                case Point pt: return pt.Coordinate;
                default: return null;
            }
        }

        private PointF Place(PointF p, SizeF s)
        {
            const float gap = 3;
            switch (PointPlacement)
            {
                case PointPlacement.UpperLeft: return new PointF(p.X - s.Width - gap, p.Y - s.Height - gap);
                case PointPlacement.UpperCenter: return new PointF(p.X - s.Width / 2, p.Y - s.Height - gap);
                case PointPlacement.UpperRight: return new PointF(p.X + gap, p.Y - s.Height - gap);
                case PointPlacement.CenterLeft: return new PointF(p.X - s.Width - gap, p.Y - s.Height / 2);
                case PointPlacement.CenterRight: return new PointF(p.X + gap, p.Y - s.Height / 2);
                case PointPlacement.LowerLeft: return new PointF(p.X - s.Width - gap, p.Y + gap);
                case PointPlacement.LowerCenter: return new PointF(p.X - s.Width / 2, p.Y + gap);
                case PointPlacement.LowerRight: return new PointF(p.X + gap, p.Y + gap);
                default: return new PointF(p.X - s.Width / 2, p.Y - s.Height / 2);
            }
        }
    }

    /// <summary>Styles for one value of a <see cref="ValueStyle"/> column.</summary>
    public class ValueItem
    {
        public ValueItem()
        {
        }

        public ValueItem(string value, AreaStyle defaultAreaStyle)
        {
            Value = value;
            DefaultAreaStyle = defaultAreaStyle;
        }

        public ValueItem(string value, LineStyle defaultLineStyle)
        {
            Value = value;
            DefaultLineStyle = defaultLineStyle;
        }

        public ValueItem(string value, PointStyle defaultPointStyle)
        {
            Value = value;
            DefaultPointStyle = defaultPointStyle;
        }

        public string Value { get; set; }

        public AreaStyle DefaultAreaStyle { get; set; } = new AreaStyle();

        public LineStyle DefaultLineStyle { get; set; } = new LineStyle();

        public PointStyle DefaultPointStyle { get; set; } = new PointStyle();

        public TextStyle DefaultTextStyle { get; set; } = new TextStyle();

        public Collection<Style> CustomStyles { get; } = new Collection<Style>();

        internal IEnumerable<Style> Styles => CustomStyles.Count > 0
            ? CustomStyles
            : new Style[] { DefaultAreaStyle, DefaultLineStyle, DefaultPointStyle, DefaultTextStyle }.Where(s => s != null);
    }

    /// <summary>Draws each feature with the <see cref="ValueItem"/> whose Value equals its <see cref="ColumnName"/> value.</summary>
    public class ValueStyle : Style
    {
        public ValueStyle()
        {
        }

        public ValueStyle(string columnName, Collection<ValueItem> valueItems)
        {
            ColumnName = columnName;
            foreach (ValueItem item in valueItems)
            {
                ValueItems.Add(item);
            }
        }

        public string ColumnName { get; set; }

        public Collection<ValueItem> ValueItems { get; } = new Collection<ValueItem>();

        protected override IEnumerable<string> GetRequiredColumnNamesCore() =>
            new[] { ColumnName }.Concat(ValueItems.SelectMany(i => i.Styles).SelectMany(s => s.GetRequiredColumnNames()));

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            var groups = features
                .Select(f => new { Feature = f, Item = f.ColumnValues.TryGetValue(ColumnName ?? string.Empty, out string v) ? ValueItems.FirstOrDefault(i => i.Value == v) : null })
                .Where(x => x.Item != null)
                .GroupBy(x => x.Item, x => x.Feature);
            foreach (var group in groups)
            {
                foreach (Style s in group.Key.Styles)
                {
                    s.Draw(group.ToList(), canvas, labelsInThisLayer, labelsInAllLayers);
                }
            }
        }
    }

    /// <summary>Styles for values from <see cref="Value"/> up to the next break.</summary>
    public class ClassBreak
    {
        public ClassBreak()
        {
        }

        public ClassBreak(double value, AreaStyle defaultAreaStyle)
        {
            Value = value;
            DefaultAreaStyle = defaultAreaStyle;
        }

        public ClassBreak(double value, LineStyle defaultLineStyle)
        {
            Value = value;
            DefaultLineStyle = defaultLineStyle;
        }

        public ClassBreak(double value, PointStyle defaultPointStyle)
        {
            Value = value;
            DefaultPointStyle = defaultPointStyle;
        }

        public double Value { get; set; }

        public AreaStyle DefaultAreaStyle { get; set; } = new AreaStyle();

        public LineStyle DefaultLineStyle { get; set; } = new LineStyle();

        public PointStyle DefaultPointStyle { get; set; } = new PointStyle();

        public Collection<Style> CustomStyles { get; } = new Collection<Style>();

        internal IEnumerable<Style> Styles => CustomStyles.Count > 0
            ? CustomStyles
            : new Style[] { DefaultAreaStyle, DefaultLineStyle, DefaultPointStyle }.Where(s => s != null);
    }

    /// <summary>Draws each feature with the largest <see cref="ClassBreak"/> not above its numeric <see cref="ColumnName"/> value.</summary>
    public class ClassBreakStyle : Style
    {
        public ClassBreakStyle()
        {
        }

        public ClassBreakStyle(string columnName)
        {
            ColumnName = columnName;
        }

        public string ColumnName { get; set; }

        public Collection<ClassBreak> ClassBreaks { get; } = new Collection<ClassBreak>();

        protected override IEnumerable<string> GetRequiredColumnNamesCore() =>
            new[] { ColumnName }.Concat(ClassBreaks.SelectMany(b => b.Styles).SelectMany(s => s.GetRequiredColumnNames()));

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            var groups = features
                .Select(f => new { Feature = f, Break = Find(f) })
                .Where(x => x.Break != null)
                .GroupBy(x => x.Break, x => x.Feature);
            foreach (var group in groups)
            {
                foreach (Style s in group.Key.Styles)
                {
                    s.Draw(group.ToList(), canvas, labelsInThisLayer, labelsInAllLayers);
                }
            }
        }

        private ClassBreak Find(Feature f)
        {
            if (!f.ColumnValues.TryGetValue(ColumnName ?? string.Empty, out string text) || !TryParse(text, out double value))
            {
                return null;
            }

            return ClassBreaks.Where(b => b.Value <= value).OrderByDescending(b => b.Value).FirstOrDefault();
        }

        /// <summary>Parses in the current then the invariant culture; an out-of-range number becomes ±double.MaxValue.</summary>
        private static bool TryParse(string text, out double value)
        {
            text = (text ?? string.Empty).Trim();
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
                || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return true;
            }

            if (text.IndexOf("E+", StringComparison.OrdinalIgnoreCase) > 0)
            {
                value = text.StartsWith("-", StringComparison.Ordinal) ? double.MinValue : double.MaxValue;
                return true;
            }

            return false;
        }
    }

    /// <summary>Ready-made area styles (a new object on every call).</summary>
    public static class AreaStyles
    {
        public static AreaStyle Evergreen1 => CreateSimpleAreaStyle(new GeoColor(255, 157, 193, 135), new GeoColor(255, 98, 130, 82));

        public static AreaStyle Evergreen2 => CreateSimpleAreaStyle(new GeoColor(255, 186, 212, 158), new GeoColor(255, 128, 160, 100));

        public static AreaStyle CreateSimpleAreaStyle(GeoColor fillColor, GeoColor outlineColor) => CreateSimpleAreaStyle(fillColor, outlineColor, 1);

        public static AreaStyle CreateSimpleAreaStyle(GeoColor fillColor, GeoColor outlineColor, int outlineWidth) =>
            new AreaStyle(new GeoPen(outlineColor, outlineWidth), new GeoSolidBrush(fillColor));

        public static AreaStyle CreateLinearGradientStyle(GeoColor fromColor, GeoColor toColor, float angle, GeoColor outlineColor) =>
            new AreaStyle(new GeoPen(outlineColor), new GeoSolidBrush(fromColor)) { FillCustomBrush = new GeoLinearGradientBrush(fromColor, toColor, angle) };
    }

    /// <summary>Ready-made line styles (a new object on every call).</summary>
    public static class LineStyles
    {
        public static LineStyle Canal1 => Create(new GeoColor(255, 130, 170, 220), 4, new GeoColor(255, 90, 130, 190), 6, new GeoColor(255, 200, 220, 245), 1);

        public static LineStyle Pipeline2 => Create(new GeoColor(255, 120, 120, 120), 3, new GeoColor(255, 60, 60, 60), 5, new GeoColor(255, 230, 230, 230), 1);

        public static LineStyle MajorStreet3 => Create(new GeoColor(255, 255, 230, 150), 6, new GeoColor(255, 150, 130, 90), 8, new GeoColor(255, 255, 255, 255), 1);

        public static LineStyle CreateSimpleLineStyle(GeoColor centerlineColor, float centerlineWidth, bool roundCap) =>
            new LineStyle(new GeoPen(centerlineColor, centerlineWidth) { RoundCap = roundCap });

        public static LineStyle CreateSimpleLineStyle(GeoColor centerlineColor, float centerlineWidth, GeoColor outerlineColor, float outerlineWidth, bool roundCap) =>
            new LineStyle(new GeoPen(outerlineColor, outerlineWidth) { RoundCap = roundCap }, new GeoPen(centerlineColor, centerlineWidth) { RoundCap = roundCap });

        private static LineStyle Create(GeoColor inner, float innerWidth, GeoColor outer, float outerWidth, GeoColor center, float centerWidth) =>
            new LineStyle(
                new GeoPen(outer, outerWidth) { RoundCap = true },
                new GeoPen(inner, innerWidth) { RoundCap = true },
                new GeoPen(center, centerWidth) { RoundCap = true });
    }

    /// <summary>Ready-made point styles (a new object on every call).</summary>
    public static class PointStyles
    {
        public static PointStyle City1 => CreateSimplePointStyle(PointSymbolType.Circle, GeoColor.StandardColors.White, GeoColor.StandardColors.Black, 1, 6);

        public static PointStyle City2 => CreateSimplePointStyle(PointSymbolType.Square, GeoColor.StandardColors.White, GeoColor.StandardColors.Black, 1, 6);

        /// <summary>A ringed dot: a white circle with a black dot as its custom style.</summary>
        public static PointStyle Capital2 => Ringed(PointSymbolType.Circle);

        /// <summary>A ringed square: a white square with a black dot as its custom style.</summary>
        public static PointStyle Capital3 => Ringed(PointSymbolType.Square);

        public static PointStyle CreateSimpleCircleStyle(GeoColor fillColor, float symbolSize, GeoColor outlineColor) =>
            CreateSimplePointStyle(PointSymbolType.Circle, fillColor, outlineColor, 1, symbolSize);

        public static PointStyle CreateSimplePointStyle(PointSymbolType symbolType, GeoColor fillColor, GeoColor outlineColor, float symbolSize) =>
            CreateSimplePointStyle(symbolType, fillColor, outlineColor, 1, symbolSize);

        public static PointStyle CreateSimplePointStyle(PointSymbolType symbolType, GeoColor fillColor, GeoColor outlineColor, float outlineWidth, float symbolSize) =>
            new PointStyle(symbolType, new GeoSolidBrush(fillColor), new GeoPen(outlineColor, outlineWidth), symbolSize);

        private static PointStyle Ringed(PointSymbolType type)
        {
            PointStyle style = CreateSimplePointStyle(type, GeoColor.StandardColors.White, GeoColor.StandardColors.Black, 1, 10);
            style.CustomPointStyles.Add(CreateSimplePointStyle(PointSymbolType.Circle, GeoColor.StandardColors.Black, GeoColor.StandardColors.Black, 1, 4));
            return style;
        }
    }
}
