using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GeoAPI.Geometries;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.Navigator.Interface.Services;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.Welrilio.SharedComponents;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using Rectangle = LANNOLOR.Welrilio.SharedComponents.Rectangle;

namespace LANNOLOR.Welrilio.MapView.Views.MapUtility
{
    /// <summary>
    /// Helpers shared by the map, its tools and services: extent conversions, the snapping and
    /// selection tolerance, cursors, projections and the splitting of a link at a point.
    /// </summary>
    public static class MapUtils
    {
        public static Rectangle GetRectangle(this RectangleShape shape)
        {
            if (shape == null)
                return null;
            return new Rectangle(new Point2D(shape.LowerLeftPoint.X, shape.LowerLeftPoint.Y),
                new Point2D(shape.UpperRightPoint.X, shape.UpperRightPoint.Y));
        }

        public static RectangleShape GetRectangleShape(Rectangle rectangle)
        {
            if (rectangle == null)
                return null;
            return new RectangleShape(rectangle.LowerLeft.X, rectangle.UpperRight.Y, rectangle.UpperRight.X, rectangle.LowerLeft.Y);
        }

        /// <summary>
        /// The world distance that the given number of screen pixels covers on the map.
        /// </summary>
        public static double SelectionDistance(WinformsMap map, float pixels)
        {
            if (map.Width <= 0)
                return 0;
            return pixels * map.CurrentExtent.Width / map.Width;
        }

        public static Cursor CreateCursor(Bitmap img, int hotX, int hotY)
        {
            // A cursor file holds its hot spot; the image is stored in it as a PNG.
            byte[] png;
            using (var stream = new MemoryStream())
            {
                img.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                png = stream.ToArray();
            }

            var cursorFile = new MemoryStream();
            var writer = new BinaryWriter(cursorFile);
            writer.Write((short)0);
            writer.Write((short)2);
            writer.Write((short)1);
            writer.Write((byte)img.Width);
            writer.Write((byte)img.Height);
            writer.Write((short)0);
            writer.Write((short)hotX);
            writer.Write((short)hotY);
            writer.Write(png.Length);
            writer.Write(22);
            writer.Write(png);
            cursorFile.Position = 0;
            try
            {
                return new Cursor(cursorFile);
            }
            catch (Exception)
            {
                return Cursors.Hand;
            }
        }

        public static IGeometry ConvertToGeometry(BaseShape shape)
        {
            return GeoAPIHelper.GetIGeometryFromWKB(shape.GetWellKnownBinary());
        }

        /// <summary>
        /// The project's projection, from and to the map's coordinate system; null when the
        /// project has none.
        /// </summary>
        public static Proj4Projection GetProjection(ISetupDataAccessor setupDataAccessor)
        {
            var mapProjection = setupDataAccessor == null ? null : setupDataAccessor.GetMapProjectionString();
            if (string.IsNullOrEmpty(mapProjection))
                return null;
            return new Proj4Projection(mapProjection, mapProjection);
        }

        /// <summary>
        /// The projection from a shape file's own coordinate system (its .prj file) to the map's;
        /// null when either is unknown.
        /// </summary>
        public static Projection GetShapfileProjection(IFeatureFileLayerSymbology layerSymbology, ISetupDataAccessor setupDataAccessor)
        {
            var projection = GetProjection(setupDataAccessor);
            if (projection == null || layerSymbology == null)
                return null;
            var prjFile = Path.ChangeExtension(layerSymbology.FileName, ".prj");
            if (!File.Exists(prjFile))
                return null;
            projection.InternalProjectionParametersString = File.ReadAllText(prjFile);
            return projection;
        }

        public static GeoImage ImageToGeoImage(this Image image)
        {
            var stream = new MemoryStream();
            image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            stream.Position = 0;
            return new GeoImage(stream);
        }

        /// <summary>
        /// Splits a link at a point, in one transaction: the link keeps the part up to the point
        /// and ends at the node there, and a copy of its row takes the rest.
        /// </summary>
        /// <param name="linkTable">The link's table.</param>
        /// <param name="nodeTableName">The table of the node at the split point.</param>
        /// <param name="link">The link's shape; its Id is the link's MUID.</param>
        /// <param name="splitPoint">The point to split at.</param>
        /// <param name="atVertex">True when the point is one of the link's vertices, false when it lies on a segment.</param>
        /// <param name="nodeMuid">The node at the split point: given, or the new node's MUID.</param>
        /// <param name="linkBeforeMuid">Set to the MUID of the part before the point.</param>
        /// <param name="linkAfterMuid">Set to the MUID of the part after the point.</param>
        /// <param name="createNode">True to insert a new node at the point.</param>
        /// <returns>The executed command, or null when the point does not split the link.</returns>
        public static IDBCommand SplitLinkBase(IMUFromToNodesTable linkTable, string nodeTableName, LineShape link, PointShape splitPoint, bool atVertex,
            ref string nodeMuid, ref string linkBeforeMuid, ref string linkAfterMuid, bool createNode)
        {
            var vertices = link.Vertices.Select(v => new Point2D(v.X, v.Y)).ToList();
            var at = new Point2D(splitPoint.X, splitPoint.Y);
            var before = new List<Point2D>();
            var after = new List<Point2D>();
            if (atVertex)
            {
                var index = Enumerable.Range(0, vertices.Count).OrderBy(i => Distance(vertices[i], at)).First();
                if (index == 0 || index == vertices.Count - 1)
                    return null;
                before.AddRange(vertices.Take(index + 1));
                after.AddRange(vertices.Skip(index));
            }
            else
            {
                var segment = Enumerable.Range(0, vertices.Count - 1).OrderBy(i => SegmentDistance(vertices[i], vertices[i + 1], at)).First();
                before.AddRange(vertices.Take(segment + 1));
                before.Add(at);
                after.Add(at);
                after.AddRange(vertices.Skip(segment + 1));
            }

            var linkMuid = link.Id;
            var toNodeMuid = linkTable.GetString(linkMuid, "_ToNodeID");
            linkTable.DataTables.BeginTransaction();
            if (createNode)
                linkTable.DataTables[nodeTableName].InsertByCommand(ref nodeMuid, new List<Point2D> { before.Last() });
            linkTable.UpdateGeomByCommand(linkMuid, before);
            linkTable.SetValueByCommand(linkMuid, "_ToNodeID", nodeMuid);
            string newLinkMuid = null;
            linkTable.DuplicateRowByCommand(linkMuid, ref newLinkMuid, GeoAPIHelper.GetWKBLinePoints(after),
                new Dictionary<string, object> { { "_FromNodeID", nodeMuid }, { "_ToNodeID", string.IsNullOrEmpty(toNodeMuid) ? null : toNodeMuid } });
            linkBeforeMuid = linkMuid;
            linkAfterMuid = newLinkMuid;
            return linkTable.DataTables.EndTransaction();
        }

        private static double Distance(Point2D a, Point2D b)
        {
            return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        private static double SegmentDistance(Point2D a, Point2D b, Point2D p)
        {
            var dx = b.X - a.X;
            var dy = b.Y - a.Y;
            var lengthSquared = dx * dx + dy * dy;
            var t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / lengthSquared));
            return Distance(new Point2D(a.X + t * dx, a.Y + t * dy), p);
        }
    }
}
