/*
 * Edit overlay for rotated rectangle (grid) polygons. Only outer-ring vertices 1 and 3 are offered
 * as resize handles. When one handle is dragged, the opposite handle stays fixed and
 * CalculateGridExtent rebuilds the other two corners using the rectangle's current rotation. If
 * that yields no positive extent, the base resize result is returned instead.
 */
namespace LANNOLOR.Welrilio.MapView.Views.Overlays
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using ThinkGeo.MapSuite.Core;
    using ThinkGeo.MapSuite.DesktopEdition;

    /// <summary>
    /// The class is used for modifing extent of grid shape.
    /// </summary>
    internal class RectangleEditInteractiveOverlay : EditInteractiveOverlay
    {
        /// <summary>
        /// A feature that is not a PolygonShape gets no handles. A polygon's outer ring must have
        /// at least four vertices for indexes 1 and 3 to exist.
        /// </summary>
        protected override IEnumerable<Feature> CalculateResizeControlPointsCore(Feature feature)
        {
            Collection<Feature> ctrlPointFeatures = new Collection<Feature>();

            PolygonShape polygonShape = feature.GetShape() as PolygonShape;
            if (polygonShape != null)
            {
                Vertex node1 = polygonShape.OuterRing.Vertices[1];
                Vertex node3 = polygonShape.OuterRing.Vertices[3];
                ctrlPointFeatures.Add(new Feature(node1, feature.Id));
                ctrlPointFeatures.Add(new Feature(node3, feature.Id));
            }

            return ctrlPointFeatures;
        }

        protected override Feature ResizeFeatureCore(Feature sourceFeature, PointShape sourceControlPoint, PointShape targetControlPoint)
        {
            PolygonShape polygonShape = sourceFeature.GetShape() as PolygonShape;
            if (polygonShape != null)
            {
                bool calculateFlag;
                Vertex node1 = polygonShape.OuterRing.Vertices[1];
                Vertex node2, node3;
                Vertex node0 = polygonShape.OuterRing.Vertices[0];
                // Rotation comes from the edge between vertex 0 and vertex 1, measured from the
                // vertical. Example: node0 (0,10) and node1 (0,0) give atan(0/10) = 0. Equal Y
                // values make the division infinite, so atan gives ±π/2.
                double rotation = Math.Atan((node0.X - node1.X) / (node0.Y - node1.Y));
                // GetPointIndex returns 0 when nothing matches. Any index other than 1 goes to the
                // else branch, which treats the drag as moving vertex 3.
                int pointIndex = GetPointIndex(polygonShape, sourceControlPoint);
                

                if (pointIndex == 1)
                {
                    node1 = new Vertex(targetControlPoint);
                    node3 = polygonShape.OuterRing.Vertices[3];
                    // Vertex 1 is passed as the lower-left corner and vertex 3 as the upper-right.
                    // The outputs fill vertex 2 (lower-right) and vertex 0 (upper-left).
                    calculateFlag = CalculateGridExtent(rotation, node1, node3, out node2, out node0);
                }
                else
                {
                    node1 = polygonShape.OuterRing.Vertices[1];
                    node3 = new Vertex(targetControlPoint);
                    calculateFlag = CalculateGridExtent(rotation, node1, node3, out node2, out node0);
                }

                if (calculateFlag)
                {
                    // Keeping the order 0,1,2,3, closed by repeating node0, means vertices 1 and 3
                    // are still the handles on the next drag. The rebuilt feature keeps the source
                    // Id.
                    var innerRing = new RingShape(new[] { node0, node1, node2, node3, node0 });
                    Feature result = new Feature(new PolygonShape(innerRing)) { Id = sourceFeature.Id };
                    return result;
                }
            }

            return base.ResizeFeatureCore(sourceFeature, sourceControlPoint, targetControlPoint);
        }

        /// <summary>
        /// Scans the outer ring and returns the first vertex within 0.00001 of the control point on
        /// both axes. If nothing matches it returns 0, which looks the same as a match on vertex 0.
        /// </summary>
        int GetPointIndex(PolygonShape sourcePolygonShape, PointShape sourceControlPointShape)
        {
            int sourceIndex = 0;

            for (int i = 0; i < sourcePolygonShape.OuterRing.Vertices.Count; i++)
            {
                Vertex nextVertex = sourcePolygonShape.OuterRing.Vertices[i];
                if (Math.Abs(nextVertex.X - sourceControlPointShape.X) <= 0.00001 && Math.Abs(nextVertex.Y - sourceControlPointShape.Y) <= 0.00001)
                {
                    sourceIndex = i;
                    break;
                }
            }

            return sourceIndex;
        }

        /// <summary>
        /// Calculates the two remaining corners of a rotated grid from two opposite corners.
        /// </summary>
        /// <param name="rotation">the rotation of grid</param>
        /// <param name="lowerLeft">left down vertex</param>
        /// <param name="upperRight">right up vertex</param>
        /// <param name="lowerRight">right down vertex</param>
        /// <param name="upperLeft">left up vertex</param>
        /// <returns>true if the corners give a grid with positive extent</returns>
        public bool CalculateGridExtent(double rotation, Vertex lowerLeft, Vertex upperRight, out Vertex lowerRight, out Vertex upperLeft)
        {
            var originX = lowerLeft.X;
            var originY = lowerLeft.Y;

            // The rectangle's two axes are the unit vectors (cosθ, sinθ) and (cos(θ+90°),
            // sin(θ+90°)), using θ = -rotation.
            var θ = -rotation;
            var cosθ = Math.Cos(θ);
            var sinθ = Math.Sin(θ);
            var cosθ90 = Math.Cos(θ + Math.PI / 2);
            var sinθ90 = Math.Sin(θ + Math.PI / 2);

            // Since sin(θ+90°) = cosθ and cos(θ+90°) = -sinθ, the determinant is cos²θ + sin²θ,
            // which is 1 up to rounding. So deltaX and deltaY are the projections of (upperRight -
            // lowerLeft) onto the two axes. Example: rotation 0, lowerLeft (0,0) and upperRight
            // (4,3) give deltaX 4 and deltaY 3, so the corners become (4,0) and (0,3).
            var determinant = (cosθ * sinθ90) - (cosθ90 * sinθ);
            var offsetX = (originY * cosθ90) - (originX * sinθ90);
            var offsetY = (originX * sinθ) - (originY * cosθ);

            var deltaX = ((upperRight.X * sinθ90) - (upperRight.Y * cosθ90) + offsetX) / determinant;
            var deltaY = ((upperRight.Y * cosθ) - (upperRight.X * sinθ) + offsetY) / determinant;

            // Fails when upperRight is not strictly right of and above lowerLeft along the rotated
            // axes, for example when a handle is dragged past the fixed corner. It also fails when
            // the rotation is NaN. Both out vertices are then default Vertex values.
            if (Double.IsNaN(deltaY) || Double.IsNaN(deltaX) || deltaX <= 0 || deltaY <= 0)
            {
                lowerRight = new Vertex();
                upperLeft = new Vertex();
                return false;
            }

            lowerRight = new Vertex(originX + (deltaX * cosθ), originY + (deltaX * sinθ));
            upperLeft = new Vertex(originX + (deltaY * cosθ90), originY + (deltaY * sinθ90));

            return true;
        }
    }
}
