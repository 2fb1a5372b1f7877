/*
 * Creates the compass, legend, mini map and scale bar adornments, adds them to the shared
 * MapToolBase adornment overlay, and keeps the legend in step with project symbology. The
 * constructor builds all four layers, with the legend and mini map hidden at first; Initialize
 * must then run to store the presenter, add the layers and subscribe to the legend overlay's
 * LegendMoved event, which redraws the adornment overlay. BuildLegend adds, updates or removes one
 * legend item per symbology entry. When items remain, it calls AdjustLegendSizeAndPosition, which
 * sizes the legend from its items and places it at the lower left through SetInitLegendLocation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using LANNOLOR.Welrilio.MapView.Interface.Constants;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using LANNOLOR.Welrilio.MapView.Properties;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
using LANNOLOR.MapSuite.UserControls.Symbology.Utility;

using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using Image = System.Drawing.Image;


namespace LANNOLOR.Welrilio.MapView.Views.MapAdornments
{
    /// <summary>
    /// Class that handles everything related to the the map adornments.
    /// </summary>
    internal class AdornmentsManager
    {
        #region Members

        private readonly CompassAdornmentLayer _compassLayer;
        /// <summary>
        /// The legend adornment layer lives inside this interactive overlay, and every legend
        /// member here reaches the layer through it.
        /// </summary>
        private readonly LegendInteractiveOverlay _legendInteractiveOverlay;
        private readonly MiniMapAdornmentLayer _miniMapAdornmentLayer;
        private readonly ScaleBarAdornmentLayer _scaleBarAdornmentLayer;

        private MapViewPresenter _mapPresenter;

        #endregion

        #region Properties

        /// <summary>
        /// Indication if the visible mini map adornment layer.
        /// </summary>
        internal MiniMapAdornmentLayer MiniMapAdornmentLayer
        {
            get { return _miniMapAdornmentLayer; }
        }

        /// <summary>
        /// Indication if the visible map legend adornment layer.
        /// </summary>
        internal LegendAdornmentLayer LegendLayer
        {
            get { return _legendInteractiveOverlay.LegendAdornmentLayer; }
        }

        /// <summary>
        /// Indication if the visible Compass adornment layer.
        /// </summary>
        internal CompassAdornmentLayer CompassLayer
        {
            get { return _compassLayer; }
        }

        /// <summary>
        /// Indication if the visible map scalebar adornment layer.
        /// </summary>
        internal ScaleBarAdornmentLayer ScaleBarLayer
        {
            get { return _scaleBarAdornmentLayer; }
        }

        #endregion Properties

        /// <summary>
        /// Creates a new AdornmentsManager.
        /// </summary>
        internal AdornmentsManager()
        {
            // The north-arrow resource is written into a memory stream as PNG, and the compass
            // GeoImage is built from that stream.
            Stream stream = new MemoryStream();
            Resources.north_arrow.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            _compassLayer = new CompassAdornmentLayer(new GeoImage(stream), Position.UpperLeft, 100);
            _legendInteractiveOverlay = new LegendInteractiveOverlay { IsVisible = false };
            _miniMapAdornmentLayer = new MiniMapAdornmentLayer { Location = AdornmentLocation.UseOffsets, IsVisible = false };
            // The scale bar uses metric units and offset positioning, and unlike the legend and
            // mini map it is left visible.
            _scaleBarAdornmentLayer = new ScaleBarAdornmentLayer { UnitFamily = UnitSystem.Metric, Location = AdornmentLocation.UseOffsets };
        }

        #region Methods

        /// <summary>
        /// Updates mini map background layer
        /// </summary>
        /// <param name="backgroundMap">background map layer</param>
        internal void UpdateBackgroundMap(Layer backgroundMap)
        {
            // Clearing first means a null map leaves the mini map with no layers; otherwise the
            // white background is added before the given map so that it lies beneath it.
            _miniMapAdornmentLayer.Layers.Clear();
            if (backgroundMap != null)
            {
                _miniMapAdornmentLayer.Layers.Add(new BackgroundLayer(new GeoSolidBrush(GeoColor.StandardColors.White)));
                _miniMapAdornmentLayer.Layers.Add(backgroundMap);
            }
        }

        /// <summary>
        /// Initializes the various map layers
        /// </summary>
        /// <param name="presenter">Presenter for view and its adorments.</param>
        internal void Initialize(MapViewPresenter presenter)
        {
            _mapPresenter = presenter;

            // Only the scale bar is added under a key; the other layers are added without one.
            MapToolBase.AdornmentOverlay.Layers.Add("ScaleBarAdornmentLayer", _scaleBarAdornmentLayer);
            MapToolBase.AdornmentOverlay.Layers.Add(_compassLayer);
            MapToolBase.AdornmentOverlay.Layers.Add(_legendInteractiveOverlay.LegendAdornmentLayer);
            // Inserting at index 0 puts the legend overlay ahead of any interactive overlays
            // already in the collection.
            MapToolBase.InteractiveOverlays.Insert(0, _legendInteractiveOverlay);

            MapToolBase.AdornmentOverlay.Layers.Add(_miniMapAdornmentLayer);

            _legendInteractiveOverlay.LegendMoved += legendInteractiveOverlay_ReDrawnLegend;
        }

        internal void AdjustLegendSizeAndPosition()
        {
            // Height is the sum of the item heights plus 3; for example, three items of height 20
            // give 63.
            var legendHeight = _legendInteractiveOverlay.LegendAdornmentLayer.LegendItems.Sum(legendItem => legendItem.Height);
            _legendInteractiveOverlay.LegendAdornmentLayer.Height = legendHeight + 3;

            // Width is the largest item total of text width, image width and the three paddings,
            // for example 60+16+2+2+4 = 84. Max throws on an empty collection, which is why
            // BuildLegend calls this only when items exist.
            var legendWidth = _legendInteractiveOverlay.LegendAdornmentLayer.LegendItems.Max(
                legendItem =>
                legendItem.Width + legendItem.ImageWidth + legendItem.ImageLeftPadding + legendItem.ImageRightPadding +
                legendItem.TextLeftPadding);
            _legendInteractiveOverlay.LegendAdornmentLayer.Width = legendWidth;

            //Applies the location to the legend.
            SetInitLegendLocation();
        }

        internal void BuildLegend(Dictionary<string, IProjectData> symbologies)
        {
            // Legend items are keyed by the dictionary key. Entries that are not symbology data,
            // or are not of the three feature types below, are skipped, and any item they already
            // have is left as it is.
            foreach (var node in symbologies)
            {
                var symbology = node.Value as IProjectSymbologyData;
                if (symbology == null)
                {
                    continue;
                }

                var nodetype = LANNOLOR.Welrilio.MapView.Interface.Constants.MapLayerNames.GetFeatureTypeByMapLayerName(symbology.NodeKeyName);
                switch (nodetype)
                {
                    case LANNOLOR.Welrilio.MapView.Interface.Constants.FeatureStyleType.PollutionSource:
                    case LANNOLOR.Welrilio.MapView.Interface.Constants.FeatureStyleType.Catchment:
                    case LANNOLOR.Welrilio.MapView.Interface.Constants.FeatureStyleType.Population:
                        break;
                    default:
                        continue;
                }

                var symb = node.Value as ISymbologyBasicOptionScope;

                if (symb == null)
                {
                    continue;
                }

                if (symb.ShowSymbol)
                {
                    // The cast below is a hard cast, so a non-single entry without category
                    // settings throws InvalidCastException. If no specified symbol matches the
                    // current symbology type, the entry's item is removed.
                    if (symb.SymbologyType != SymbologyOption.Single)
                    {
                        var settings = (ISymbologyCategorySettings)(node.Value);
                        List<ISymbologyCategorySetting> lstSpecifiedSymbols = settings.SpecifiedSymbols.FindAll(x => x.SymbolType == symb.SymbologyType);
                        if (lstSpecifiedSymbols.Count == 0)
                        {
                            if (_legendInteractiveOverlay.LegendAdornmentLayer.LegendItems.Contains(node.Key))
                                _legendInteractiveOverlay.LegendAdornmentLayer.LegendItems.Remove(node.Key);

                            continue;
                        }
                    }

                    // An existing item keeps its text and gets only a new image style; a new item
                    // also gets the node title in black 8-point Arial.
                    ISymbologyFeatureStyle defaultStyle =
                        Welrilio.ProjectNodeData.SymbologyCommon.SymbologyHelper.GetDefaultFeatureStyle(symbology, symb.SymbologyType);

                    if (_legendInteractiveOverlay.LegendAdornmentLayer.LegendItems.Contains(node.Key))
                        _legendInteractiveOverlay.LegendAdornmentLayer.LegendItems[node.Key].ImageStyle = SymbologyUtility.CreateBasicStyle(defaultStyle);
                    else
                    {
                        var legendItem = new LegendItem
                        {
                            ImageStyle = SymbologyUtility.CreateBasicStyle(defaultStyle),
                            TextStyle = new TextStyle(symbology.NodeTitle, new GeoFont("Arial", 8), new GeoSolidBrush(GeoColor.SimpleColors.Black)),
                        };
                        _legendInteractiveOverlay.LegendAdornmentLayer.LegendItems.Add(node.Key, legendItem);
                    }
                }
                else
                {
                    // A symbol that is switched off removes its legend item if one exists.
                    if (_legendInteractiveOverlay.LegendAdornmentLayer.LegendItems.Contains(node.Key))
                        _legendInteractiveOverlay.LegendAdornmentLayer.LegendItems.Remove(node.Key);
                }
            }

            // When the last item has been removed, the legend keeps its earlier size and position.
            if (_legendInteractiveOverlay.LegendAdornmentLayer.LegendItems.Count > 0)
            {
                AdjustLegendSizeAndPosition();
            }
        }

        internal void MapLegendVisible(bool bShow)
        {
            // The layer and its interactive overlay are given the same visibility, so neither is
            // shown without the other.
            _legendInteractiveOverlay.LegendAdornmentLayer.IsVisible = bShow;
            _legendInteractiveOverlay.IsVisible = bShow;
        }

        internal void SetInitLegendLocation()
        {
            _legendInteractiveOverlay.LegendAdornmentLayer.XOffsetInPixel = 0;
            // Y is the map height minus the legend height, so the bottom of the legend meets the
            // bottom of the map; for example, 600 - 63 gives 537. The legend height must therefore
            // be set before this runs.
            _legendInteractiveOverlay.LegendAdornmentLayer.YOffsetInPixel = MapToolBase.MapHeight - _legendInteractiveOverlay.LegendAdornmentLayer.Height;
        }

        private void legendInteractiveOverlay_ReDrawnLegend(object sender, DrawingOverlayEventArgs e)
        {
            // Only the adornment overlay is refreshed after the legend moves.
            MapToolBase.MapRefresh(MapToolBase.AdornmentOverlay);
        }
        #endregion
    }
}
