/*
 * Wraps existing point, line and area styles so that a selection is drawn only for features whose
 * owning overlay is visible. Each constructor copies the source style's pens, brushes and custom
 * styles. Each DrawCore treats feature.Id as a key into MapUtility.ActiveModel, trying the
 * database table overlay first and the non-database selectable overlay second. It then hands only
 * the surviving features to the base drawing. Point and line selections also consult the node or
 * link table overlay fetched in their constructor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Drawing2D;
using System.IO;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.CustomizedStyles
{
    public class SelectionPointStyle : PointStyle
    {
        private readonly LayerOverlay _referenceOverlay;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionPointStyle"/> class.
        /// </summary>
        public SelectionPointStyle(PointStyle style) : base(style.SymbolType, style.SymbolSolidBrush, style.SymbolPen, (int)style.SymbolSize)
        {
            // The source style's custom point styles are added to this style's collection, so both
            // styles hold the same instances.
            foreach (var pointBaseStyle in style.CustomPointStyles)
            {
                CustomPointStyles.Add(pointBaseStyle);
            }

            // The overlay that is used by DB tables is always created, so just fetch it
            _referenceOverlay = MapUtility.ActiveModel.GetDbTableOverlay(MapUtility.ActiveModel.NetNodeTable);
        }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas,
                                         Collection<SimpleCandidate> labelsInThisLayer,
                                         Collection<SimpleCandidate> labelsInAllLayers)
        {
            var visibleFeatures = new List<Feature>();
            foreach (var feature in features)
            {
                // The feature Id must name an overlay; a database table overlay is preferred over
                // a non-database one.
                var overlay = MapUtility.ActiveModel.GetDbTableOverlay(feature.Id);
                if (overlay == null)
                {
                    overlay = MapUtility.ActiveModel.GetNonDbSelectableOverlay(feature.Id);
                    if (overlay == null)
                    {
                        // A feature that matches neither kind of overlay aborts the whole draw
                        // with InvalidDataException instead of being skipped.
                        throw new InvalidDataException("The selected layer should not be null in this case.");
                    }
                    else
                    {
                        if (overlay.IsVisible)
                        {
                            visibleFeatures.Add(feature);
                        }
                    }
                }
                else
                {
                    if (overlay.IsVisible)
                    {
                        // A database-backed point is kept only while the first layer of the node
                        // table overlay is visible. The exception is Id mw_Tank, which needs only
                        // its own overlay to be visible.
                        if (feature.Id == "mw_Tank" || _referenceOverlay.Layers[0].IsVisible)
                            visibleFeatures.Add(feature);
                    } 
                }
            }
            // The base style draws only the filtered list, which may be empty.
            base.DrawCore(visibleFeatures, canvas, labelsInThisLayer, labelsInAllLayers);
        }
    }

    public class SelectionLineStyle : LineStyle
    {
        private readonly LayerOverlay _referenceOverlay;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionLineStyle"/> class.
        /// </summary>
        public SelectionLineStyle(LineStyle style) : base(style.OuterPen, style.InnerPen, style.CenterPen)
        {
            foreach (var lineStyle in style.CustomLineStyles)
            {
                CustomLineStyles.Add(lineStyle);
            }

            // Fetched once here; on every draw, DrawCore reads the visibility of this overlay's
            // first layer to choose between link and overview features.
            _referenceOverlay = MapUtility.ActiveModel.GetDbTableOverlay(MapUtility.ActiveModel.NetLinkTable);
        }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas,
                                         Collection<SimpleCandidate> labelsInThisLayer,
                                         Collection<SimpleCandidate> labelsInAllLayers)
        {
            var visibleFeatures = new List<Feature>();
            foreach (var feature in features)
            {
                var featureId = feature.Id;
                // Overview features are looked up under the link table's name, so their visibility
                // follows that overlay.
                if (featureId == "LinkOverviewOverlay")
                {
                    // Overview overlay is not based on an associate database, hence treat it separately
                    featureId = MapUtility.ActiveModel.NetLinkTable;
                }
                var overlay = MapUtility.ActiveModel.GetDbTableOverlay(featureId);
                if (overlay == null)
                {
                    // This fallback lookup uses the original feature Id, not the remapped one.
                    overlay = MapUtility.ActiveModel.GetNonDbSelectableOverlay(feature.Id);
                    if (overlay == null)
                    {
                        throw new InvalidDataException("The selected layer should not be null in this case.");
                    }
                    else
                    {
                        if (overlay.IsVisible)
                        {
                            visibleFeatures.Add(feature);
                        }
                    }
                }
                else
                {
                    if (overlay.IsVisible)
                    {
                        // With the link table layer visible, overview features are dropped; with
                        // it hidden, link table features are dropped and overview features stand
                        // in, so each link is highlighted from one source. For example, with the
                        // layer hidden, Id LinkOverviewOverlay passes and the link table Id does
                        // not.
                        if (_referenceOverlay.Layers[0].IsVisible)
                        {
                            if (feature.Id != "LinkOverviewOverlay")
                            {
                                visibleFeatures.Add(feature);
                            }
                        }
                        else
                        {
                            if (feature.Id != MapUtility.ActiveModel.NetLinkTable)
                            {
                                visibleFeatures.Add(feature);
                            }
                        }
                    }
                }
            }
            base.DrawCore(visibleFeatures, canvas, labelsInThisLayer, labelsInAllLayers);
        }
    }

    /// <summary>
    /// Applies the same visibility filter without a reference overlay, so only the owning overlay's
    /// visibility decides.
    /// </summary>
    public class SelectionAreaStyle : AreaStyle
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionAreaStyle"/> class.
        /// </summary>
        public SelectionAreaStyle(AreaStyle style)
            : base(style.OutlinePen, style.FillSolidBrush, style.PenBrushDrawingOrder)
        {
            foreach (var areaStyle in style.CustomAreaStyles)
            {
                CustomAreaStyles.Add(areaStyle);
            }
        }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas,
                                         Collection<SimpleCandidate> labelsInThisLayer,
                                         Collection<SimpleCandidate> labelsInAllLayers)
        {
            var visibleFeatures = new List<Feature>();
            foreach (var feature in features)
            {
                // The ?? keeps the database table overlay when one exists and otherwise falls back
                // to the non-database selectable overlay.
                var overlay = MapUtility.ActiveModel.GetDbTableOverlay(feature.Id) ?? MapUtility.ActiveModel.GetNonDbSelectableOverlay(feature.Id);
                if (overlay == null)
                {
                    throw new InvalidDataException("The selected layer should not be null in this case.");
                }
                else
                {
                    if (overlay.IsVisible)
                    {
                        visibleFeatures.Add(feature);
                    }
                }
            }
            base.DrawCore(visibleFeatures, canvas, labelsInThisLayer, labelsInAllLayers);
        }
    }
}
