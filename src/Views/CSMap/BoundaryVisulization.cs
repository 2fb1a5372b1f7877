/*
 * Builds one map overlay holding fourteen in-memory feature layers, one per boundary kind, and
 * fills them with copies of catchment, load point, node or link shapes that boundary records point
 * to. The constructor creates the overlay and its layers. Initialize must be called with the
 * presenter before any loading, since loading reads the presenter's data tables. ApplySymbology
 * either loads a layer and sets its style or hides it, and ReloadBoundaryVisualization refills
 * only the layers that are visible. ReorderLayers and ClearLayers change the stacking order or
 * empty the layers without removing them from the overlay.
 */
using System;
using System.Collections.Generic;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
using LANNOLOR.MapSuite.UserControls.Symbology.Utility;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using LANNOLOR.Welrilio.MapView.Views.MapTools;
using LANNOLOR.Welrilio.ProjectNodeData.Interface;
using LANNOLOR.Welrilio.ProjectNodeData.SymbologyCommon;

namespace LANNOLOR.Welrilio.MapView.Views.CSMap
{
    public class BoundaryVisulization
    {
        /// <summary>
        /// Each layer field is set once in the constructor and also registered in the overlay under
        /// a string key, so the same object is reached both through this field and through a name
        /// lookup.
        /// </summary>
        private readonly InMemoryFeatureLayer _rainfallBoundaryInMemoryLayer;
        private readonly InMemoryFeatureLayer _evapoTransBoundaryInMemoryLayer;
        private readonly InMemoryFeatureLayer _airTempBoundaryInMemoryLayer;
        private readonly InMemoryFeatureLayer _catchDischargeBoundaryInMemoryLayer;
        private readonly InMemoryFeatureLayer _catchDischgAreaBoundaryInMemoryLayer;
        private readonly InMemoryFeatureLayer _catchDischgPEBoundaryInMemoryLayer;
        private readonly InMemoryFeatureLayer _loadPointDischargeInMemoryLayer;
        private readonly InMemoryFeatureLayer _loadPointDischargePerUnitInMemoryLayer;
        private readonly InMemoryFeatureLayer _inflowToNodeBoundaryInMemoryLayer;
        private readonly InMemoryFeatureLayer _inflowToLinkBoundaryInMemoryLayer;
        private readonly InMemoryFeatureLayer _inflowFromResultBoundaryInMemoryLayer;
        private readonly InMemoryFeatureLayer _outletWLBoundaryInMemoryLayer;
        private readonly InMemoryFeatureLayer _exfiltrationFromNodeBoundaryInMemoryLayer;
        private readonly InMemoryFeatureLayer _exfiltrationFromLinkBoundaryInMemoryLayer;
        /// <summary>
        /// Owns every boundary layer; it is exposed through BoundaryOverlay and handed to the map
        /// by AddOverlayToMap.
        /// </summary>
        private readonly LayerOverlay _boundaryOverlay;
        /// <summary>
        /// Stays null until Initialize runs; any load before that would fail when
        /// AddGeomFeaturesToBoundaryLayer reads _mapPresenter.DataTables.
        /// </summary>
        private MapViewPresenter _mapPresenter;

        public LayerOverlay BoundaryOverlay
        {
            get
            {
                return _boundaryOverlay;
            }
        }

        /// <summary>
        /// The keys registered here are the same strings LoadBoundary switches on and
        /// ApplySymbology receives, so renaming a key in only one of these places stops that layer
        /// from matching.
        /// </summary>
        public BoundaryVisulization()
        {
            _boundaryOverlay = new LayerOverlay();
            // The assignment inside the argument stores the new layer in its field and in the
            // overlay in one step; the order of these calls is the initial layer order in the
            // overlay.
            _boundaryOverlay.Layers.Add("boundaryRainfallLayer", _rainfallBoundaryInMemoryLayer = new InMemoryFeatureLayer());
            _boundaryOverlay.Layers.Add("boundaryEvapoTransLayer", _evapoTransBoundaryInMemoryLayer = new InMemoryFeatureLayer());
            _boundaryOverlay.Layers.Add("boundaryAirTempLayer", _airTempBoundaryInMemoryLayer = new InMemoryFeatureLayer());
            _boundaryOverlay.Layers.Add("boundaryCatchDischargeLayer", _catchDischargeBoundaryInMemoryLayer = new InMemoryFeatureLayer());
            _boundaryOverlay.Layers.Add("boundaryCatchDischgAreaLayer", _catchDischgAreaBoundaryInMemoryLayer = new InMemoryFeatureLayer());
            _boundaryOverlay.Layers.Add("boundaryCatchDischgPELayer", _catchDischgPEBoundaryInMemoryLayer = new InMemoryFeatureLayer());
            _boundaryOverlay.Layers.Add("boundaryLoadPointDischarge", _loadPointDischargeInMemoryLayer = new InMemoryFeatureLayer());
            _boundaryOverlay.Layers.Add("boundaryLoadPointDischargePerUnit", _loadPointDischargePerUnitInMemoryLayer = new InMemoryFeatureLayer());
            _boundaryOverlay.Layers.Add("boundaryInflowToNodeLayer", _inflowToNodeBoundaryInMemoryLayer = new InMemoryFeatureLayer());
            _boundaryOverlay.Layers.Add("boundaryInflowToLinkLayer", _inflowToLinkBoundaryInMemoryLayer = new InMemoryFeatureLayer());
            _boundaryOverlay.Layers.Add("boundaryInflowFromResultLayer", _inflowFromResultBoundaryInMemoryLayer = new InMemoryFeatureLayer());
            _boundaryOverlay.Layers.Add("boundaryOutletWLLayer", _outletWLBoundaryInMemoryLayer = new InMemoryFeatureLayer());
            _boundaryOverlay.Layers.Add("boundaryExfiltrationFromNodeLayer", _exfiltrationFromNodeBoundaryInMemoryLayer = new InMemoryFeatureLayer());
            _boundaryOverlay.Layers.Add("boundaryExfiltrationFromLinkLayer", _exfiltrationFromLinkBoundaryInMemoryLayer = new InMemoryFeatureLayer());
        }

        public void Initialize(MapViewPresenter presenter)
        {
            _mapPresenter = presenter;
            // Every layer is cast to FeatureLayer here, and its first zoom level is extended
            // through Level20, so the single style that ApplySymbology puts on ZoomLevel01 is used
            // at all those levels.
            foreach (FeatureLayer currentLayer in _boundaryOverlay.Layers)
            {
                currentLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            }
        }

        /// <summary>
        /// Returns null both for a name the overlay does not hold and for a held layer that is not
        /// an InMemoryFeatureLayer, because of the as cast.
        /// </summary>
        public InMemoryFeatureLayer GetTargetLayer(string layerName)
        {
            if (_boundaryOverlay.Layers.Contains(layerName))
            {
                return _boundaryOverlay.Layers[layerName] as InMemoryFeatureLayer;
            }

            return null;
        }

        /// <summary>
        /// Maps a layer key to a boundary type number, the model table whose shapes are copied, and
        /// the boundary column read for that table; for example "boundaryOutletWLLayer" gives type
        /// 12, msm_Node and NodeID. Any key not listed returns without touching a layer.
        /// </summary>
        private void LoadBoundary(string boundaryLayerName)
        {
            int boundaryType; string featureTable, boundaryField;
            InMemoryFeatureLayer currentLayer;
            switch (boundaryLayerName)
            {
                case "boundaryRainfallLayer": boundaryType = 1; featureTable = "msm_Catchment"; boundaryField = "CatchID"; currentLayer = _rainfallBoundaryInMemoryLayer; break;
                case "boundaryAirTempLayer": boundaryType = 2; featureTable = "msm_Catchment"; boundaryField = "CatchID"; currentLayer = _airTempBoundaryInMemoryLayer; break;
                case "boundaryEvapoTransLayer": boundaryType = 3; featureTable = "msm_Catchment"; boundaryField = "CatchID"; currentLayer = _evapoTransBoundaryInMemoryLayer; break;
                case "boundaryCatchDischargeLayer": boundaryType = 4; featureTable = "msm_Catchment"; boundaryField = "CatchID"; currentLayer = _catchDischargeBoundaryInMemoryLayer; break;
                case "boundaryCatchDischgAreaLayer": boundaryType = 5; featureTable = "msm_Catchment"; boundaryField = "CatchID"; currentLayer = _catchDischgAreaBoundaryInMemoryLayer; break;
                case "boundaryCatchDischgPELayer": boundaryType = 6; featureTable = "msm_Catchment"; boundaryField = "CatchID"; currentLayer = _catchDischgPEBoundaryInMemoryLayer; break;
                case "boundaryLoadPointDischarge": boundaryType = 7; featureTable = "msm_LoadPoint"; boundaryField = "LoadCategoryNo"; currentLayer = _loadPointDischargeInMemoryLayer; break;
                case "boundaryLoadPointDischargePerUnit": boundaryType = 8; featureTable = "msm_LoadPoint"; boundaryField = "LoadCategoryNo"; currentLayer = _loadPointDischargePerUnitInMemoryLayer; break;

                case "boundaryInflowToNodeLayer": boundaryType = 9; featureTable = "msm_Node"; boundaryField = "NodeID"; currentLayer = _inflowToNodeBoundaryInMemoryLayer; break;
                case "boundaryOutletWLLayer": boundaryType = 12; featureTable = "msm_Node"; boundaryField = "NodeID"; currentLayer = _outletWLBoundaryInMemoryLayer; break;
                case "boundaryExfiltrationFromNodeLayer": boundaryType = 13; featureTable = "msm_Node"; boundaryField = "NodeID"; currentLayer = _exfiltrationFromNodeBoundaryInMemoryLayer; break;
                    
                case "boundaryInflowToLinkLayer": boundaryType = 10; featureTable = "msm_Link"; boundaryField = "LinkID"; currentLayer = _inflowToLinkBoundaryInMemoryLayer; break;
                case "boundaryExfiltrationFromLinkLayer": boundaryType = 14; featureTable = "msm_Link"; boundaryField = "LinkID"; currentLayer = _exfiltrationFromLinkBoundaryInMemoryLayer; break;
                default:
                    return;
            }

            AddGeomFeaturesToBoundaryLayer(currentLayer, boundaryType, boundaryField, featureTable);
        }

        /// <summary>
        /// Replaces the layer's features with shapes chosen by the msm_BBoundary rows of the given
        /// type, and each row's ConnectionTypeNo picks how. Type 1 copies every feature of the
        /// table. Type 2 copies the features named in the selection list given by ListName. Type 3
        /// copies the one feature whose id equals the boundary field value. Type 5 copies the
        /// features whose LoadCategoryNo equals that value. Any other type adds nothing.
        /// </summary>
        private void AddGeomFeaturesToBoundaryLayer(InMemoryFeatureLayer currentLayer, int boundaryType, string boundaryField, string featureTable)
        {
            currentLayer.InternalFeatures.Clear();
            // For boundaryType 4 this yields the filter text TypeNo = '4', with the number written
            // inside quotes.
            var filterSQL = string.Format("{0} = '{1}'", "TypeNo", boundaryType);
            // The result is keyed by the boundary record's MUID, and each value array follows the
            // order of this field list, so reordering the list would shift the indexes 0 to 2 read
            // below.
            var boundaryDictionary = _mapPresenter.DataTables["msm_BBoundary"].GetMuidAndFieldsWhereOrder(new List<string>{"ConnectionTypeNo", "ListName", boundaryField}, filterSQL, null, true);

            // Source of the geometry, looked up by table name in the active model, so shapes come
            // from the model's own layer for that table.
            var currentLayerEx = MapUtility.ActiveModel.GetDbTargetLayer(featureTable);
            foreach (var boundaryItem in boundaryDictionary)
            {
                // The as casts give null when a value has another type; a null type number becomes
                // 0 through GetValueOrDefault and matches no case.
                var boundaryTypeNo = boundaryItem.Value[0] as int?;
                var boudaryScopeType = boundaryItem.Value[1] as string;
                var boundaryFieldValue = boundaryItem.Value[2] as string;

                // A row with a null boundary field is skipped entirely, even for connection types
                // 1 and 2, which do not read that value.
                if (boundaryItem.Value[2] != null)
                {
                    switch (boundaryTypeNo.GetValueOrDefault())
                    {
                        case 1:
                            //include all features of the table into the boundary InMemoryLayer
                            var tableFeatures = currentLayerEx.GetAllFeatures();
                            foreach (var feature in tableFeatures)
                            {
                                // Only the shape is copied into a new Feature, so the new feature
                                // carries just the BoundaryID column and none of the source
                                // feature's columns.
                                var boundaryFeature = new Feature(feature.GetShape());
                                // BoundaryID holds the MUID of the boundary record that selected
                                // this shape.
                                boundaryFeature.ColumnValues.Add("BoundaryID", boundaryItem.Key);
                                // The Contains check keeps the first feature stored under a given
                                // Id, so a later record yielding the same Id neither replaces it
                                // nor changes its BoundaryID.
                                if (!currentLayer.InternalFeatures.Contains(boundaryFeature.Id))
                                {
                                    currentLayer.InternalFeatures.Add(boundaryFeature.Id, boundaryFeature);
                                }
                            }
                            break;
                        case 2:
                            //first, get feature MUIDs in the selection list, and then add these features into the boundary InMemoryLayer
                            var muidList = _mapPresenter.DataTables["m_Selection"].GetDistinctStringsFilteredOrder("ItemMUID", "SelectionID", boudaryScopeType, "TableName", featureTable, null, false);
                            var features = currentLayerEx.GetFeatures(muidList);

                            foreach (var feature in features)
                            {
                                var boundaryFeature = new Feature(feature.GetShape());
                                boundaryFeature.ColumnValues.Add("BoundaryID", boundaryItem.Key);
                                if (!currentLayer.InternalFeatures.Contains(boundaryFeature.Id))
                                {
                                    currentLayer.InternalFeatures.Add(boundaryFeature.Id, boundaryFeature);
                                }
                            }
                            break;
                        case 3:
                            // Only a non-empty field value is looked up, and a lookup that finds
                            // no feature adds nothing.
                            if (!string.IsNullOrEmpty(boundaryFieldValue))
                            {
                                var feature = currentLayerEx.GetFeature(boundaryFieldValue);
                                if (feature != null)
                                {
                                    var boundaryFeature = new Feature(feature.GetShape());
                                    boundaryFeature.ColumnValues.Add("BoundaryID", boundaryItem.Key);
                                    if (!currentLayer.InternalFeatures.Contains(boundaryFeature.Id))
                                    {
                                        currentLayer.InternalFeatures.Add(boundaryFeature.Id, boundaryFeature);
                                    }
                                }
                            }
                            break;
                        case 5:
                            // The filter column is fixed as LoadCategoryNo rather than taken from
                            // boundaryField, and it is compared against the record's third value
                            // converted to text.
                            var muids = _mapPresenter.DataTables[featureTable].GetMUIDs("LoadCategoryNo", boundaryItem.Value[2].ToString(), false, null, false);
                            var loadCateFeatures = currentLayerEx.GetFeatures(muids);
                            foreach (var feature in loadCateFeatures)
                            {
                                var boundaryFeature = new Feature(feature.GetShape());
                                boundaryFeature.ColumnValues.Add("BoundaryID", boundaryItem.Key);
                                if (!currentLayer.InternalFeatures.Contains(boundaryFeature.Id))
                                {
                                    currentLayer.InternalFeatures.Add(boundaryFeature.Id, boundaryFeature);
                                }
                            }
                            break;
                    }
                }
            }

            // The index is rebuilt after every refill, including one that ends empty, so drawing
            // and queries see the current feature set.
            currentLayer.BuildIndex();
        }

        /// <summary>
        /// The name "CSBoundaryOverlays" only switches the whole overlay's visibility and leaves
        /// each layer's own flag alone. Any other held name is loaded and styled when the symbology
        /// data implements ISymbologyBasicOptionScope with ShowSymbol set; otherwise that layer is
        /// only hidden. Its features stay until the next load or ClearLayers.
        /// </summary>
        public void ApplySymbology(string boundaryLayer,IProjectSymbologyData symbologyData)
        {
            if (boundaryLayer == "CSBoundaryOverlays")
            {
                _boundaryOverlay.IsVisible = symbologyData.Visible;
            }
            else
            {
                if (_boundaryOverlay.Layers.Contains(boundaryLayer))
                {

                    var boundarySymbologyData = symbologyData as ISymbologyBasicOptionScope;
                    if (boundarySymbologyData != null && boundarySymbologyData.ShowSymbol)
                    {
                        // Loading happens every time a shown layer's style is applied, so the
                        // layer reflects the current boundary records at that moment.
                        LoadBoundary(boundaryLayer);

                        // The style is built from the default feature style for the chosen
                        // symbology type.
                        var symbologyTheme = SymbologyUtility.CreateBasicStyle(symbologyData.GetDefaultFeatureStyle(boundarySymbologyData.SymbologyType));
                        // Non-null for every key added by the constructor, since each of those
                        // layers is an InMemoryFeatureLayer.
                        var targetFeatureLayer = (_boundaryOverlay.Layers[boundaryLayer] as FeatureLayer);

                        // Clearing first leaves exactly one custom style on the layer, so repeated
                        // calls do not stack styles.
                        targetFeatureLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Clear();
                        targetFeatureLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(symbologyTheme);
                        targetFeatureLayer.IsVisible = true;
                    }
                    else
                    {
                        var targetLayer = _boundaryOverlay.Layers[boundaryLayer];
                        targetLayer.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Hidden layers are not refilled here; they keep their old features until ApplySymbology
        /// shows them, which loads them again.
        /// </summary>
        public void ReloadBoundaryVisualization()
        {
            foreach (var boundaryLayerName in _boundaryOverlay.Layers.GetKeys()) 
            {
                if (_boundaryOverlay.Layers[boundaryLayerName].IsVisible)
                {
                    LoadBoundary(boundaryLayerName);
                }
            }
        }

        public void AddOverlayToMap()
        {
            // The overlay object itself is added, so later layer, style and visibility changes on
            // it reach the map without adding it again.
            MapToolBase.Overlays.Add(_boundaryOverlay);
        }

        /// <summary>
        /// Walks the list from its end and moves each known name to the end of the overlay's
        /// collection, so the first name ends up last. Example: layers [A, B, C] with order [C, A];
        /// A moves to give [B, C, A], then C moves to give [B, A, C]. Names not in the list stay
        /// ahead of the listed ones, and empty or unknown names are ignored.
        /// </summary>
        public void ReorderLayers(List<string> layerOrder)
        {
            for (int i = layerOrder.Count - 1; i >= 0; i--)
            {
                var layerName = layerOrder[i];
                if (!string.IsNullOrEmpty(layerName))
                {
                    if (_boundaryOverlay.Layers.Contains(layerName))
                    {
                        var currentLayer = _boundaryOverlay.Layers[layerName];
                        _boundaryOverlay.Layers.Remove(layerName);
                        _boundaryOverlay.Layers.Add(layerName, currentLayer);
                    }
                }
            }
        }

        /// <summary>
        /// Empties every layer and rebuilds its index while keeping the layers, their styles and
        /// their visibility. ApplySymbology or ReloadBoundaryVisualization can refill them later.
        /// </summary>
        public void ClearLayers()
        {
            _rainfallBoundaryInMemoryLayer.InternalFeatures.Clear();
            _rainfallBoundaryInMemoryLayer.BuildIndex();

            _evapoTransBoundaryInMemoryLayer.InternalFeatures.Clear();
            _evapoTransBoundaryInMemoryLayer.BuildIndex();

            _airTempBoundaryInMemoryLayer.InternalFeatures.Clear();
            _airTempBoundaryInMemoryLayer.BuildIndex();

            _catchDischargeBoundaryInMemoryLayer.InternalFeatures.Clear();
            _catchDischargeBoundaryInMemoryLayer.BuildIndex();

            _catchDischgAreaBoundaryInMemoryLayer.InternalFeatures.Clear();
            _catchDischgAreaBoundaryInMemoryLayer.BuildIndex();

            _catchDischgPEBoundaryInMemoryLayer.InternalFeatures.Clear();
            _catchDischgPEBoundaryInMemoryLayer.BuildIndex();

            _loadPointDischargeInMemoryLayer.InternalFeatures.Clear();
            _loadPointDischargeInMemoryLayer.BuildIndex();

            _loadPointDischargePerUnitInMemoryLayer.InternalFeatures.Clear();
            _loadPointDischargePerUnitInMemoryLayer.BuildIndex();

            _inflowToNodeBoundaryInMemoryLayer.InternalFeatures.Clear();
            _inflowToNodeBoundaryInMemoryLayer.BuildIndex();

            _inflowToLinkBoundaryInMemoryLayer.InternalFeatures.Clear();
            _inflowToLinkBoundaryInMemoryLayer.BuildIndex();

            _inflowFromResultBoundaryInMemoryLayer.InternalFeatures.Clear();
            _inflowFromResultBoundaryInMemoryLayer.BuildIndex();

            _outletWLBoundaryInMemoryLayer.InternalFeatures.Clear();
            _outletWLBoundaryInMemoryLayer.BuildIndex();

            _exfiltrationFromNodeBoundaryInMemoryLayer.InternalFeatures.Clear();
            _exfiltrationFromNodeBoundaryInMemoryLayer.BuildIndex();

            _exfiltrationFromLinkBoundaryInMemoryLayer.InternalFeatures.Clear();
            _exfiltrationFromLinkBoundaryInMemoryLayer.BuildIndex();
        }
    }
}
