/*
 * Edit overlay with three extra behaviours. Style setters write point styles into the first
 * ValueStyle on ZoomLevel01 of the existing-control-points layer. A double-click is swallowed when
 * the first edited line or polygon is already at its minimum vertex count. In Move mode, a
 * GeometryCollectionShape is moved by shifting every point, line and polygon member by the drag
 * offset.
 */
using System.Linq;
using System.Windows.Forms;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.Overlays
{
    internal class WelrilioEditInteractiveOverlay : EditInteractiveOverlay
    {
        #region Fields

        private PointStyle _existingControlPointStyle;

        private PointStyle _draggedExistingControlPointStyle;

        #endregion

        #region Properties

        /// <summary>
        /// The setter always stores the value. It then assigns it to the single value item whose
        /// Value is null or empty, the style for points without a "selected" value. CustomStyles[0]
        /// must be a ValueStyle, or the cast throws. SingleOrDefault throws if more than one item
        /// matches. If none matches, the style is only stored.
        /// </summary>
        public PointStyle ExistingControlPointStyle
        {
            get
            {
                return _existingControlPointStyle;
            }
            set
            {
                _existingControlPointStyle = value;
                var valueStyle = (ValueStyle) ExistingControlPointsLayer.ZoomLevelSet.ZoomLevel01.CustomStyles[0];
                var valueItem = valueStyle.ValueItems.SingleOrDefault(item => string.IsNullOrEmpty(item.Value));
                if (valueItem != null)
                {
                    valueItem.DefaultPointStyle = value;
                }
            }
        }

        /// <summary>
        /// Works like ExistingControlPointStyle, but targets the value item whose Value is exactly
        /// "selected".
        /// </summary>
        public PointStyle DraggedExistingControlPointStyle
        {
            get { return _draggedExistingControlPointStyle; }
            set
            {
                _draggedExistingControlPointStyle = value;
                var valueStyle = (ValueStyle) ExistingControlPointsLayer.ZoomLevelSet.ZoomLevel01.CustomStyles[0];
                var valueItem = valueStyle.ValueItems.SingleOrDefault(item => item.Value == "selected");
                if (valueItem != null)
                {
                    valueItem.DefaultPointStyle = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Only the first feature in EditShapesLayer is checked. An empty InteractiveResult is
        /// returned without calling the base handler in two cases: a line with 2 or fewer vertices,
        /// or a polygon whose outer ring has 4 or fewer. Other shapes always reach the base
        /// handler.
        /// </summary>
        protected override InteractiveResult MouseDoubleClickCore(InteractionArguments interactionArguments)
        {
            if (EditShapesLayer.InternalFeatures.Count > 0)
            {
                var shape = this.EditShapesLayer.InternalFeatures[0].GetShape();
                if (shape is LineShape)
                {
                    LineShape lineShape = shape as LineShape;
                    if (lineShape.Vertices.Count <= 2)
                    {
                        return new InteractiveResult();
                    }
                }
                else if (shape is PolygonShape)
                {
                    //if the ring has only two vertices, cannot remove vertices, will trigger bugs for generating grid
                    PolygonShape polygonShape = shape as PolygonShape;
                    if (polygonShape.OuterRing.Vertices.Count <= 4)
                    {
                        return new InteractiveResult();
                    }
                }
            }

            return base.MouseDoubleClickCore(interactionArguments);
        }

        protected override Feature DragFeatureCore(Feature sourceFeature, PointShape sourceControlPoint, PointShape targetControlPoint)
        {
            // Only Move mode with a GeometryCollectionShape is handled here; every other drag goes
            // to the base implementation.
            if (ControlPointType == ControlPointType.Move)
            {
                //If this is a grid shape, we should move the whole grid to the target control point
                GeometryCollectionShape geometryCollectionShape = sourceFeature.GetShape() as GeometryCollectionShape;

                if (geometryCollectionShape != null)
                {
                    // The offset is the target minus the source control point. Example: source
                    // (10,5) and target (12,4) give (2,-1), which is added to every point X/Y and
                    // every line, outer-ring and inner-ring vertex. Members of any other shape
                    // type are not shifted.
                    double disX = targetControlPoint.X - sourceControlPoint.X;
                    double disY = targetControlPoint.Y - sourceControlPoint.Y;
                    foreach (var shape in geometryCollectionShape.Shapes)
                    {
                        PointShape pointShape = shape as PointShape;
                        if (pointShape != null)
                        {
                            pointShape.X += disX;
                            pointShape.Y += disY;
                        }
                        else
                        {
                            LineShape lineShape = shape as LineShape;
                            if (lineShape != null)
                            {
                                for (int i = 0; i < lineShape.Vertices.Count(); i++)
                                {
                                    var vertices = lineShape.Vertices;
                                    // Each vertex is replaced with a new Vertex at the shifted
                                    // position instead of being edited where it sits.
                                    vertices[i] = new Vertex(vertices[i].X + disX, vertices[i].Y + disY);
                                }
                            }
                            else
                            {
                                PolygonShape polygonShape = shape as PolygonShape;
                                if (polygonShape != null)
                                {
                                    for (int i = 0; i < polygonShape.OuterRing.Vertices.Count; i++)
                                    {
                                        var vertices = polygonShape.OuterRing.Vertices;
                                        vertices[i] = new Vertex(vertices[i].X + disX, vertices[i].Y + disY);
                                    }

                                    for (int i = 0; i < polygonShape.InnerRings.Count; i++)
                                    {
                                        var innerRing = polygonShape.InnerRings[i];
                                        for (int j = 0; j < innerRing.Vertices.Count; j++)
                                        {
                                            var vertices = innerRing.Vertices;
                                            vertices[j] = new Vertex(vertices[j].X + disX, vertices[j].Y + disY);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The returned Feature is built from the shifted shape alone. sourceFeature's
                    // Id and column values are not passed to it.
                    return new Feature(geometryCollectionShape);
                }
            }

            return base.DragFeatureCore(sourceFeature, sourceControlPoint, targetControlPoint);
        }
    }
}
