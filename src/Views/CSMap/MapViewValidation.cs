/*
 * Draws validation results as circle markers on three in-memory map layers held in one overlay,
 * and maps a clicked or hovered location back to the validation item under it. Initialize must run
 * first: it stores the presenter, styles the layers and puts them in the overlay, and
 * AddOverlayToMap then attaches the overlay to the map. Engine results set through ValidationItems
 * are drawn onto an error layer and a warning layer, and each marker records its position in that
 * list. Rows of data tables with validation errors go to a third layer, and each marker carries a
 * "table;key" text. GetItemAtLocation reads these values back, and the picking and editor-opening
 * methods build on it, firing status and editor topics through the presenter's work item.
 */
using LANNOLOR.Welrilio.CSEditors.Interface.Services;
using LANNOLOR.Welrilio.DataModule.Interface.EventArgs;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.MapView.Interface;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.SimulationModule.Interface;
using LANNOLOR.Welrilio.SharedComponents;
using Microsoft.Practices.CompositeUI.EventBroker;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using System.Diagnostics;
using LANNOLOR.Welrilio.MapView.Views.MapTools;

namespace LANNOLOR.Welrilio.MapView.Views.CSMap
{
    /// <summary>
    /// Handles map view validation visualisation and querying for the validation state at a location
    /// </summary>
    public class MapViewValidation
    {
        /// <summary>
        /// Holds the data-table error markers, keyed by table name plus row key so
        /// UpdateDataTableValidation can replace single entries; each marker carries an "ErrorMark"
        /// column.
        /// </summary>
        private readonly InMemoryFeatureLayer _dataTableValidationErrorsLayer;
        /// <summary>
        /// Engine error markers; each one's "ErrorIndex" column is its position in
        /// _validationItems.
        /// </summary>
        private readonly InMemoryFeatureLayer _validationErrorsLayer;
        private readonly InMemoryFeatureLayer _validationWarningsLayer;
        private readonly LayerOverlay _validationOverlay;
        /// <summary>
        /// Engine markers point into this list by position, so a new list should be followed by
        /// ShowEngineValidation; otherwise GetItemAtLocation can return the wrong item or index
        /// past the end.
        /// </summary>
        private List<IValidationItem> _validationItems;
        /// <summary>
        /// Set only by Initialize; until then, every method that fires a topic, refreshes the
        /// overlay or reads data tables fails with a null reference.
        /// </summary>
        private MapViewPresenter _presenter;

        /// <summary>
        /// The layers start empty, unstyled and outside the overlay; Initialize styles them and
        /// adds them.
        /// </summary>
        public MapViewValidation()
        {
            _validationErrorsLayer = new InMemoryFeatureLayer();
            _validationWarningsLayer = new InMemoryFeatureLayer();
            _dataTableValidationErrorsLayer=new InMemoryFeatureLayer();
            _validationOverlay = new LayerOverlay();
        }

        public LayerOverlay ValidationOverlay
        {
            get { return _validationOverlay; }
        }

        public List<IValidationItem> ValidationItems
        {
            set { _validationItems = value; }
        }

        public event EventHandler ValidationItemsChanged;

        public bool ValidationItemsExist()
        {
            // Counts drawn markers, not entries in _validationItems, so items whose feature could
            // not be found on the map do not count.
            return _validationErrorsLayer.InternalFeatures.Count + _validationWarningsLayer.InternalFeatures.Count + _dataTableValidationErrorsLayer.InternalFeatures.Count > 0;
        }

        /// <summary>
        /// Throttle state for status bar updates from PickupInvalidItemAndShowText.
        /// </summary>
        private DateTime _timeOfLastStatusUpdate;
        /// <summary>
        /// Null means the status bar holds no validation text from this class, so repeated misses
        /// do not fire empty updates.
        /// </summary>
        private string _lastValidationStatusMessage;

        /// <summary>
        /// Gets the validation item at the location and opens the 
        /// status info event args containing the validation info at the location.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public IValidationItem PickupInvalidItemAndShowText(PointShape location)
        {
            if (!ValidationItemsExist())
                return null;
            
            // The lookup runs before the throttle check, so the caller always gets the current
            // item even when the status bar is left alone.
            IValidationItem item = GetItemAtLocation(location);

            //To avoid many updates, only update status at most ever 250 ms
            if (_timeOfLastStatusUpdate + TimeSpan.FromMilliseconds(250) > DateTime.Now)
                return item;

            // For example, a call 100 ms after the last update returns the item without touching
            // the status bar, while a call 300 ms after it fires a new update.
            _timeOfLastStatusUpdate = DateTime.Now;
            if (item == null)
            {
                // No message was shown before, so there is nothing to reset.
                if (_lastValidationStatusMessage == null)
                    return null;

                //Reset status bar message
                _presenter.WorkItem.EventTopics["StatusUpdate"].Fire(this, new StatusInfoEventArgs(String.Empty, false, TraceEventType.Information, -1, 100), null, PublicationScope.Global);
                _lastValidationStatusMessage = null;
                return null;
            }

            _lastValidationStatusMessage = item.Text; //To avoid many status updates with the same message

            var statusEventArgs = new StatusInfoEventArgs(item.Text, false, TraceEventType.Information, -1, 100);
            _presenter.WorkItem.EventTopics["StatusUpdate"].Fire(this, statusEventArgs, null, PublicationScope.Global);
            return item;
        }

        /// <summary>
        /// Gets the validation item at the location if there exists one near
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        public IValidationItem GetItemAtLocation(PointShape location)
        {
            if (!ValidationItemsExist())
                return null;
            
            //Check the error features first
            _validationErrorsLayer.Open();
            // Both tag columns are requested so that query results carry the values the loops
            // below read.
            var columnNames = new Collection<string>
                                  {
                                      "ErrorIndex",
                                      "ErrorMark"
                                  };

            // Turns a 10-pixel horizontal screen span into metres at the current extent, so the
            // search radius stays ten pixels wide at any zoom; if 1000 m of map fill 500 px, the
            // radius is 20 m.
            double distance = ExtentHelper.GetWorldDistanceBetweenTwoScreenPoints(MapToolBase.MapCurrentExtent, 0, 0, 10, 0, (float)MapToolBase.MapWidth, (float)MapToolBase.MapHeight, MapToolBase.MapUnit, DistanceUnit.Meter);
            // Only the single nearest error marker within the radius is fetched.
            Collection<Feature> features = _validationErrorsLayer.QueryTools.GetFeaturesNearestTo(location, MapToolBase.MapUnit, 1, columnNames, distance, DistanceUnit.Meter);

            IValidationItem item = null;
            int index;
            // If several features come back, the last one with a parseable index wins, and
            // features without one are skipped.
            foreach (var feature in features)
            {
                if(int.TryParse(feature.ColumnValues["ErrorIndex"], out index))
                    item = _validationItems[index];
            }
            _validationErrorsLayer.Close();

            if (item == null)//We did not find any validation error here - check warnings layer
            {
                _validationWarningsLayer.Open();
                // The warnings query allows up to 11 nearest markers, and the last parseable one
                // in the returned collection is kept.
                features = _validationWarningsLayer.QueryTools.GetFeaturesNearestTo(location, MapToolBase.MapUnit, 11, columnNames, distance, DistanceUnit.Meter);

                foreach (var feature in features)
                {
                    if (int.TryParse(feature.ColumnValues["ErrorIndex"], out index))
                        item = _validationItems[index];
                }
                _validationWarningsLayer.Close();
            }
            // Table errors are searched only when neither engine layer had a hit, so engine
            // results take precedence at a shared spot.
            if (item == null)
            {
                _dataTableValidationErrorsLayer.Open();
                features = _dataTableValidationErrorsLayer.QueryTools.GetFeaturesNearestTo(location, MapToolBase.MapUnit, 11, columnNames, distance, DistanceUnit.Meter);

                foreach (var feature in features)
                {
                    string errormark = feature.ColumnValues["ErrorMark"];
                    // ErrorMark is built as "table;key", so "Pipes;P12" gives table "Pipes" and
                    // key "P12". A table name or key that contains ';' splits into more than two
                    // parts, and that marker is ignored.
                    string[] keyValues = errormark.Split(';');
                    if (keyValues.Length == 2)
                    {
                        item = new DataTableValidationItem(keyValues[0], keyValues[1]);
                    }
                }
                _dataTableValidationErrorsLayer.Close();
            }
            return item;
        }

        /// <summary>
        /// Resolves the item under the click, asks the editor views to show that item's row in the
        /// editor for its table, then puts the item text on the status bar.
        /// </summary>
        public void OpenEditorAtValidationItemClicked(PointShape location)
        {
            IValidationItem item = GetItemAtLocation(location);
            if (item == null)
                return;

            var csEditorAccessor = _presenter.WorkItem.Services.Get<ICsEditorAccessor>(true);
            string[] names = csEditorAccessor.GetViewNameFromTable(item.LocationTable);
            // Only the first view name is used; a null or empty array, or an empty first name,
            // ends the method without doing anything.
            if (names != null && names.Length > 0)
            {
                if (string.IsNullOrEmpty(names[0]))
                    return;
                // The parameters are positional: editor view name, item key, then the map view's
                // active topic and its name.
                List<string> msgParams = new List<string> { names[0], item.MUID, "topic://MapViewModule/MapViewActive", "MapView" };
                try
                {
                    _presenter.WorkItem.EventTopics["topic://MouseModule/CsEditorViewsActive"]
                                    .Fire(this, new Microsoft.Practices.CompositeUI.Utility.DataEventArgs<List<string>>(msgParams),
                                            _presenter.WorkItem, Microsoft.Practices.CompositeUI.EventBroker.PublicationScope.Global);
                    
                    var statusEventArgs = new StatusInfoEventArgs(item.Text, false, TraceEventType.Information, -1, 100);
                    _presenter.WorkItem.EventTopics["StatusUpdate"]
                                        .Fire(this, statusEventArgs, null, PublicationScope.Global);
                }
                catch (Microsoft.Practices.CompositeUI.EventBroker.EventTopicException ex)
                {
                    // EventTopicException wraps exceptions thrown by subscribers, so the first
                    // inner one is rethrown to surface the subscriber's own error.
                    if (ex.Exceptions.Count > 0)
                        throw ex.Exceptions[0];
                    else
                        throw;
                }
            }
        }

        /// <summary>
        /// Must run before the overlay is used. Every marker is a circle with a transparent fill
        /// and a coloured outline: red at size 20 for errors, yellow at size 20 for warnings, and
        /// orange-red at size 15 for table errors, so a table marker sits inside an engine marker
        /// at the same spot.
        /// </summary>
        public void Initialize(MapViewPresenter presenter)
        {
            _presenter = presenter;

            //Initialize errors layer
            var errPointStyle = new PointStyle(PointSymbolType.Circle, 
                                               new GeoSolidBrush(GeoColor.StandardColors.Transparent), 
                                               new GeoPen(GeoColor.StandardColors.Red),
                                               20);
            _validationErrorsLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = errPointStyle;
            // The style set on level 1 is applied through level 20, so markers look the same at
            // every standard zoom level.
            _validationErrorsLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            _validationOverlay.Layers.Add("ValidationErrorsLayer",_validationErrorsLayer);

            //Initialize warnings layer
            var warnPointStyle = new PointStyle(PointSymbolType.Circle, 
                                                new GeoSolidBrush(GeoColor.StandardColors.Transparent), 
                                                new GeoPen(GeoColor.StandardColors.Yellow),
                                                20);
            _validationWarningsLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = warnPointStyle;
            _validationWarningsLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            _validationOverlay.Layers.Add("ValidationWarningsLayer",_validationWarningsLayer);

            //Initialize data table validation errors layer
            var datatableErrPointStyle = new PointStyle(PointSymbolType.Circle,
                                                        new GeoSolidBrush(GeoColor.StandardColors.Transparent),
                                                        new GeoPen(GeoColor.StandardColors.OrangeRed),
                                                        15);
            _dataTableValidationErrorsLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = datatableErrPointStyle;
            _dataTableValidationErrorsLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            _validationOverlay.Layers.Add("DataTableValidationErrorsLayer", _dataTableValidationErrorsLayer);
        }

        /// <summary>
        /// Clears layers and removes validation background colour
        /// </summary>
        public void ClearLayers()
        {
            // The index is rebuilt after each clear so spatial queries stop returning removed
            // markers; the map is not redrawn here.
            _validationErrorsLayer.InternalFeatures.Clear();
            _validationErrorsLayer.BuildIndex();
            _dataTableValidationErrorsLayer.InternalFeatures.Clear();
            _dataTableValidationErrorsLayer.BuildIndex();
            _validationWarningsLayer.InternalFeatures.Clear();
            _validationWarningsLayer.BuildIndex();
            if (ValidationItemsChanged != null)
                ValidationItemsChanged(this, null);
        }

        /// <summary>
        /// Adds the validation overlay to the Map. This must be a separate method because it can only be called AFTER Map Initialization is Complete.
        /// </summary>
        public void AddOverlayToMap()
        {
            // MapToolBase is used statically, so this works only once the map it wraps exists.
            MapToolBase.Overlays.Add("ValidationOverlay", _validationOverlay);
        }

        /// <summary>
        /// Refreshes the Validation Overlay on the Map.
        /// </summary>
        public void RefreshValidationOverlay()
        {
            // The redraw must run on the view's UI thread. From another thread, BeginInvoke queues
            // it and returns without waiting. The cast requires the view to be a Windows Forms
            // control.
            if (((System.Windows.Forms.Control)_presenter.View).InvokeRequired)
                ((System.Windows.Forms.Control)_presenter.View).BeginInvoke(new Action(() => MapToolBase.MapRefresh(_validationOverlay)));
            else
                MapToolBase.MapRefresh(_validationOverlay);
        }

        /// <summary>
        /// For each listed row key, any old marker is removed, and a new one is added only when the
        /// flag is false and the feature exists on the map. For example, {"P1": true, "P2": false}
        /// for table Pipes removes "PipesP1" and rebuilds "PipesP2". Tables with no map layer are
        /// skipped, and layer visibility is not checked here.
        /// </summary>
        public void UpdateDataTableValidation(List<TableValidationInfo> UpdateTables)
        {
            foreach (TableValidationInfo updateTableInfo in UpdateTables)
            {
                string tablename = updateTableInfo.Table.TableName;
                SqlFeatureLayerEx featureLayer = MapUtility.ActiveModel.GetDbTargetLayer(tablename);
                if (featureLayer != null)
                {
                    foreach (KeyValuePair<string, bool> pair in updateTableInfo.MuidsInfo)
                    {
                        // The key has no separator, unlike errormark: "Pipes" and "P2" give
                        // "PipesP2" here and "Pipes;P2" below.
                        string featureKey = tablename + pair.Key;
                        string errormark = tablename + ";" + pair.Key;
                        if (_dataTableValidationErrorsLayer.InternalFeatures.Contains(featureKey))
                            _dataTableValidationErrorsLayer.InternalFeatures.Remove(featureKey);
                        if (pair.Value == false&&!_dataTableValidationErrorsLayer.InternalFeatures.Contains(featureKey))
                        {
                            Feature featureFromMap = featureLayer.GetFeature(pair.Key);
                            if (featureFromMap != null)
                            {
                                Feature errorMark = GetErrorMarkFromFeature(featureFromMap);
                                errorMark.Tag = tablename;
                                errorMark.ColumnValues.Add("ErrorMark", errormark);
                                _dataTableValidationErrorsLayer.InternalFeatures.Add(featureKey, errorMark);
                            }
                        }
                    }
                }
            }
            // One index rebuild after all changes keeps queries in step with the added and removed
            // markers.
            _dataTableValidationErrorsLayer.BuildIndex();
            RefreshValidationOverlay();
            if (ValidationItemsChanged != null)
                ValidationItemsChanged(this, null);
        }

        public void ShowAllValidations()
        {
            // Table errors are drawn first, then engine results, with one refresh at the end.
            ShowDataTableValidation();
            ShowEngineValidation();
            RefreshValidationOverlay();
        }

        /// <summary>
        /// Checks validation engine results for special error/warning markings and visualises
        /// the results on the in memory layers
        /// </summary>
        public void ShowEngineValidation()
        {
            // With no engine results set, the layers keep whatever they showed before.
            if (_validationItems == null)
                return;
            
            _validationErrorsLayer.Open();
            _validationErrorsLayer.Clear();
            _validationWarningsLayer.Open();
            _validationWarningsLayer.Clear();

            // The column list is reset each time so that "ErrorIndex" is defined exactly once on
            // both layers.
            _validationErrorsLayer.Columns.Clear();
            _validationErrorsLayer.Columns.Add(new FeatureSourceColumn("ErrorIndex", DbfColumnType.Numeric.ToString(),30));
            _validationWarningsLayer.Columns.Clear();
            _validationWarningsLayer.Columns.Add(new FeatureSourceColumn("ErrorIndex", DbfColumnType.Numeric.ToString(),30));

            // Markers are added inside transactions and saved to the layers by the commits after
            // the loop.
            _validationErrorsLayer.EditTools.BeginTransaction();
            _validationWarningsLayer.EditTools.BeginTransaction();

            // The counter advances for every item, including those without a marker, so ErrorIndex
            // always equals the list position. If items 0 and 2 are drawn but item 1 has no map
            // layer, the markers hold 0 and 2.
            int counter = 0;
            foreach (var item in _validationItems)
            {
                SqlFeatureLayerEx featureLayer = MapUtility.ActiveModel.GetDbTargetLayer(item.LocationTable);

                if (featureLayer != null)
                {
                    Feature featureFromMap = featureLayer.GetFeature(item.MUID);
                    
                    if (featureFromMap != null)
                    {
                        Feature errorMark = GetErrorMarkFromFeature(featureFromMap);
                        errorMark.Tag = item.LocationTable;
                        errorMark.ColumnValues.Add("ErrorIndex", counter.ToString(CultureInfo.InvariantCulture));

                        // Item types other than Warning and Error get no marker.
                        switch (item.Type)
                        {
                            case ValidationItemType.Warning:
                                _validationWarningsLayer.EditTools.Add(errorMark);
                                break;
                            case ValidationItemType.Error:
                                _validationErrorsLayer.EditTools.Add(errorMark);
                                break;
                        }

                    }
                }
                counter++;
            }
            _validationErrorsLayer.EditTools.CommitTransaction();
            _validationErrorsLayer.Close();

            _validationWarningsLayer.EditTools.CommitTransaction();
            _validationWarningsLayer.Close();
            if (ValidationItemsChanged != null)
                ValidationItemsChanged(this, null);
        }

        public void ShowLayers(Boolean bShow)
        {
            // Showing re-adds only the two engine layers, while hiding clears every layer of the
            // overlay, including the data-table layer. The redraw runs on the calling thread.
            if(bShow)
            {
                _validationOverlay.Layers.Add(_validationErrorsLayer);
                _validationOverlay.Layers.Add(_validationWarningsLayer);
            }
            else
            {
                _validationOverlay.Layers.Clear();
            }
            MapToolBase.MapRefresh(_validationOverlay);
        }

        /// <summary>
        /// Shows the data table validation errors on the map
        /// </summary>
        public void ShowDataTableValidation()
        {
            // The layer is taken out of the overlay while it is rebuilt, and it is added back at
            // the end.
            _validationOverlay.Layers.Remove(_dataTableValidationErrorsLayer);
            _dataTableValidationErrorsLayer.InternalFeatures.Clear();
            _dataTableValidationErrorsLayer.Open();
            _dataTableValidationErrorsLayer.Columns.Clear();
            _dataTableValidationErrorsLayer.Columns.Add(new FeatureSourceColumn("ErrorMark", DbfColumnType.Character.ToString(), 30));
            _dataTableValidationErrorsLayer.Close();
            // Tables come from the presenter, so Initialize must have run.
            List<IMUTable> tables = _presenter.DataTables.GetTableHasValidationErrors();
            foreach (var table in tables)
            {
                SqlFeatureLayerEx featureLayer = MapUtility.ActiveModel.GetDbTargetLayer(table.TableName);
                if (featureLayer != null)
                {
                    foreach (KeyValuePair<string, Dictionary<string, string>> pair in table.ValidationInfo)
                    {
                        // Only rows whose map layer is visible are marked, and rows of hidden
                        // layers get no marker until this runs again.
                        if (featureLayer.IsVisible)
                        {
                            // The same key scheme as in UpdateDataTableValidation, so later
                            // incremental updates find these entries.
                            string featureKey = table.TableName + pair.Key;
                            string errormark = table.TableName + ";" + pair.Key;
                            Feature featureFromMap = featureLayer.GetFeature(pair.Key);
                            if (featureFromMap != null)
                            {
                                Feature errorMark = GetErrorMarkFromFeature(featureFromMap);
                                errorMark.Tag = table.TableName;
                                errorMark.ColumnValues.Add("ErrorMark", errormark);
                                _dataTableValidationErrorsLayer.InternalFeatures.Add(featureKey, errorMark);
                            }
                        }
                    }
                }
            }
            _dataTableValidationErrorsLayer.BuildIndex();
            _validationOverlay.Layers.Add(_dataTableValidationErrorsLayer);
            if (ValidationItemsChanged != null)
                ValidationItemsChanged(this,null);
        }
        
        /// <summary>
        /// Returns a point into the feature shape, which is either the center of the feature bbox (in case of polygons or most lines)
        /// or the center of the middle point if the line has even number of vertices or the middle vertex if uneven
        /// </summary>
        /// <param name="featureFromMap"></param>
        /// <returns></returns>
        private Feature GetErrorMarkFromFeature(Feature featureFromMap)
        {
            // A point feature is used as is. A line with 4 vertices gives the midpoint of vertices
            // 1 and 2 (countVertices / 2 = 2), and one with 5 vertices gives vertex 2. Polygons
            // and other shapes use their center point.
            PointShape point;
            var shape = featureFromMap.GetShape();
            var pointShape = shape as PointShape;
            if (pointShape != null)
                point = pointShape;
            else
            {
                var lineShape = shape as LineShape;
                if (lineShape != null)
                {
                    int countVertices = lineShape.Vertices.Count;
                    if (countVertices % 2 == 0)
                    {
                        int vertexIndexMiddle = countVertices / 2;
                        Vertex v1 = lineShape.Vertices[vertexIndexMiddle - 1];
                        Vertex v2 = lineShape.Vertices[vertexIndexMiddle];
                        point = new PointShape((v1.X + v2.X) / 2, (v1.Y + v2.Y) / 2);
                    }
                    else
                    {
                        point = new PointShape(lineShape.Vertices[(countVertices - 1) / 2]);
                    }
                }
                else
                    point = shape.GetCenterPoint();
            }
            // The new feature has only geometry and no source columns; callers add the tag and tag
            // column.
            return new Feature(point);
        }
    }

    /// <summary>
    /// Implementation of IValidationItem used for table validation error locating on map
    /// </summary>
    class DataTableValidationItem : IValidationItem
    {
        /// <summary>
        /// Type and Chainage are never set, so they keep their default values.
        /// </summary>
        public DataTableValidationItem(string table, string muid)
        {
            MUID = muid;
            LocationTable = table;
            // This text is shown on the status bar when the marker is picked or clicked.
            Text=string.Format("Error table: {0}, error muid: {1}", table, muid);
        }

        public string MUID { get; private set; }
        public double Chainage { get; private set; }
        public ValidationItemType Type { get; private set; }
        public string LocationTable { get; private set; }

        public string Text { get; private set; }
    }
}
