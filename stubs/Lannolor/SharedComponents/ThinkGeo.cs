// Stand-in for the maker's shared ThinkGeo add-ons (LANNOLOR.Welrilio.SharedComponents.ThinkGeo): extent repair
// and a line style that marks each line with an image.
namespace LANNOLOR.Welrilio.SharedComponents.ThinkGeo
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using global::ThinkGeo.MapSuite.Core;
    using NetTopologySuite.Geometries;
    using NetTopologySuite.IO;
    using NetTopologySuite.LinearReferencing;

    public static class ThinkGeoUtility
    {
        /// <summary>
        /// Makes an extent usable for zooming, in place: a side of zero length (e.g. the extent of a single node)
        /// grows to 1% of the other side, or to 100 map units if both are zero. Returns the same rectangle.
        /// </summary>
        public static RectangleShape GetValidExtent(RectangleShape extent)
        {
            var width = extent.Width > 0 ? extent.Width : extent.Height > 0 ? extent.Height / 100 : 100;
            var height = extent.Height > 0 ? extent.Height : extent.Width > 0 ? extent.Width / 100 : 100;
            if (width != extent.Width || height != extent.Height)
            {
                double cx = (extent.LowerLeftPoint.X + extent.UpperRightPoint.X) / 2;
                double cy = (extent.LowerLeftPoint.Y + extent.UpperRightPoint.Y) / 2;
                extent.ExpandToInclude(new RectangleShape(cx - width / 2, cy + height / 2, cx + width / 2, cy - height / 2));
            }
            return extent;
        }
    }

    /// <summary>Draws lines with the pen, and <see cref="Image"/> (unscaled) at the middle of each line.</summary>
    public class ImageLineStyle : LineStyle
    {
        private Image _image;
        private GeoImage _geoImage;

        public ImageLineStyle(GeoPen pen) : base(pen)
        {
        }

        public Image Image
        {
            get { return _image; }
            set
            {
                _image = value;
                _geoImage = null;
            }
        }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            var list = features.ToList();
            base.DrawCore(list, canvas, labelsInThisLayer, labelsInAllLayers);
            if (_image == null)
                return;
            if (_geoImage == null)
            {
                using (var stream = new MemoryStream())
                {
                    _image.Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    _geoImage = new GeoImage(stream);
                }
            }
            var reader = new WKBReader();
            foreach (var feature in list)
            {
                var geometry = reader.Read(feature.GetWellKnownBinary());
                for (var i = 0; i < geometry.NumGeometries; i++)
                {
                    if (!(geometry.GetGeometryN(i) is LineString line) || line.IsEmpty)
                        continue;
                    var middle = new LengthIndexedLine(line).ExtractPoint(line.Length / 2);
                    var screen = canvas.ToScreen(middle.X, middle.Y);
                    canvas.DrawScreenImageWithoutScaling(_geoImage, screen.X, screen.Y, DrawingLevel.LevelFour, 0, 0, 0);
                }
            }
        }
    }
}
