namespace LANNOLOR.Welrilio.MapView.Views
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Data;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    using DevExpress.XtraBars;

    using LANNOLOR.Welrilio.Infrastructure.Interface;
    using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
    using LANNOLOR.Welrilio.Infrastructure.Interface.Interface;
    using LANNOLOR.Welrilio.DataModule.Interface.DataType;
    using LANNOLOR.Welrilio.DataModule.Interface.EventArgs;
    using LANNOLOR.Welrilio.DataModule.Interface.Services;
    using LANNOLOR.Welrilio.Flooding.Interface.Services;
    using LANNOLOR.Welrilio.MapView.Interface.Services;
    using LANNOLOR.Welrilio.MapView.Services;
    using LANNOLOR.Welrilio.SharedComponents;
    using LANNOLOR.Welrilio.SimulationModule.Interface;
    using LANNOLOR.Welrilio.MapView.Views.CSMap;
    using LANNOLOR.Welrilio.MapView.Views.MapAdornments;
    using LANNOLOR.Welrilio.MapView.Views.MapBackground;
    using LANNOLOR.Welrilio.MapView.Views.MapTools;
    using LANNOLOR.Welrilio.MapView.Views.MapUtility;
    using LANNOLOR.Welrilio.MapView.Views.WDMap;
    using LANNOLOR.Welrilio.Navigator.Interface.Services;
    using LANNOLOR.Welrilio.ProjectNodeData.Interface;
    using LANNOLOR.Welrilio.ProjectNodeData.SymbologyCommon;
    using LANNOLOR.Welrilio.Symbology.Interface.Services;
    using LANNOLOR.Flooding.Interface.DataModule;
    using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
    using GeoAPI.Geometries;
    using Microsoft.Practices.CompositeUI;
    using Microsoft.Practices.CompositeUI.EventBroker;
    using Microsoft.Practices.CompositeUI.SmartParts;
    using ThinkGeo.MapSuite.Core;

    #endregion

    /// <summary>
    /// Presenter class for the visualization view
    /// </summary>
    public class MapViewPresenter : Presenter<IMapView>
    {
        #region priviate Fileds
        /// <summary>
        /// Size of the geometry read buffer.
        /// </summary>
        private const int GeometryBufferSize = 1024;

        /// <summary>
        /// _buffer
        /// </summary>
        private readonly byte[] _buffer = new byte[GeometryBufferSize];

        /// <summary>
        /// The _map displaythreshold
        /// </summary>
        private int _mapDisplaythreshold;

        /// <summary>
        /// IDataSource instance.
        /// </summary>
        private IDataSource _dataSource;

        /// <summary>
        /// Opened lazily by MapSqlLayerConnection and closed in OnDataBaseChanging and Dispose; it
        /// must be reset to null after closing so the next get opens a fresh one.
        /// </summary>
        private object _mapSqlLayerConnection;

        /// <summary>
        /// ILogService instance.
        /// </summary>
        private ILogService _logService;

        /// <summary>
        /// The _grid def.
        /// </summary>
        private IGridDefinition _gridDef;

        /// <summary>
        /// The _mesh def.
        /// </summary>
        private IMeshDefinition _meshDef;

        /// <summary>
        /// The _m 21 boundaries.
        /// </summary>
        private IM21BoundaryList _m21Boundaries;

        /// <summary>
        /// The _m 21 FM boundaries.
        /// </summary>
        private IM21FMBoundaryList _m21FMBoundaries;

        /// <summary>
        /// IDataTableContainer instance.
        /// </summary>
        private IDataTableContainer _dataTables;

        /// <summary>
        /// MapView accessor instance.
        /// </summary>
        private MapViewAccessor _mapViewAccessor;

        /// <summary>
        /// The MapView layers instance.
        /// </summary>
        private MapViewLayers _layerService;

        private MapBookmarkManager _mapBookmarkManager;

        private object _pickupModeEditor;

        /// <summary>
        /// _stopWatch
        /// </summary>
        private Stopwatch _stopWatch;

        /// <summary>
        /// The _flooding service.
        /// </summary>
        private IFloodingService _floodingService;

        /// <summary>
        /// While true, flooding change events raised by map edits are ignored so the map does not
        /// redraw what it just changed itself.
        /// </summary>
        private bool _updateFloodingDataFromMap;

        /// <summary>
        /// _adornmentsManager
        /// </summary>
        private AdornmentsManager _adornmentsManager;

        /// <summary>
        /// _backgroundMapManager
        /// </summary>
        private BackgroundMapManager _backgroundMapManager;

        /// <summary>
        /// _mapToolManager
        /// </summary>
        private MapToolManager _mapToolManager;

        /// <summary>
        /// _mapViewValidation
        /// </summary>
        private MapViewValidation _mapViewValidation;

        /// <summary>
        /// _csMapManager
        /// </summary>
        private CSMapManager _csMapManager;

        /// <summary>
        /// _wdMapManager
        /// </summary>
        private WDMapManager _wdMapManager;

        /// <summary>
        /// _customOverlaysManager
        /// </summary>
        private CustomOverlaysManager _customOverlaysManager;

        private bool _mapOverviewMode;

        #endregion
        #region public properties

        /// <summary>
        /// Gets _customOverlaysManager
        /// </summary>
        public CustomOverlaysManager CustomOverlaysManager
        {
            get
            {
                return _customOverlaysManager;
            }
        }

        /// <summary>
        /// Gets or sets the _map display threshold.
        /// </summary>
        /// <value>The _map display threshold.</value>
        public int MapDisplaythreshold
        {
            get
            {
                return _mapDisplaythreshold;
            }

            set
            {
                _mapDisplaythreshold = value;
            }
        }

        /// <summary>
        /// Gets _csMapManager
        /// </summary>
        public CSMapManager CsMapManager
        {
            get
            {
                return _csMapManager;
            }
        }

        /// <summary>
        /// Gets _wdMapManager
        /// </summary>
        public WDMapManager WdMapManager
        {
            get
            {
                return _wdMapManager;
            }
        }

        /// <summary>
        /// Gets _mapViewValidation
        /// </summary>
        public MapViewValidation MapViewValidation
        {
            get
            {
                return _mapViewValidation;
            }
        }

        /// <summary>
        /// Gets _mapToolManager
        /// </summary>
        public MapToolManager MapToolManager
        {
            get
            {
                return _mapToolManager;
            }
        }

        /// <summary>
        /// Gets _backgroundMapManager
        /// </summary>
        internal BackgroundMapManager BackgroundMapManager
        {
            get
            {
                return _backgroundMapManager;
            }
        }

        /// <summary>
        /// Gets _adornmentsManager
        /// </summary>
        internal AdornmentsManager AdornmentsManager
        {
            get
            {
                return _adornmentsManager;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [update flooding data from map].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [update flooding data from map]; otherwise, <c>false</c>.
        /// </value>
        public bool UpdateFloodingDataFromMap
        {
            get
            {
                return _updateFloodingDataFromMap;
            }

            set
            {
                _updateFloodingDataFromMap = value;
            }
        }

        /// <summary>
        /// Gets or sets DataTables
        /// </summary>
        public IDataTableContainer DataTables
        {
            get
            {
                return _dataTables;
            }

            set
            {
                _dataTables = value;
            }
        }

        /// <summary>
        ///  Gets or sets the database connection. 
        /// </summary>
        /// <value>The _data source.</value>
        public IDataSource DataSource
        {
            get
            {
                return _dataSource;
            }

            set
            {
                _dataSource = value;
            }
        }

        /// <summary>
        /// Gets map sql layer connection
        /// </summary>
        public object MapSqlLayerConnection
        {
            get
            {
                // The connection is opened on first use and kept; after a database change
                // OnDataBaseChanging clears it so the next read opens one on the new data source.
                if (_mapSqlLayerConnection == null)
                {
                    _mapSqlLayerConnection = _dataSource.CreateOpenDBConnection();
                }

                return _mapSqlLayerConnection;
            }
        }

        /// <summary>
        /// Gets _logService
        /// </summary>
        public ILogService LogService
        {
            get
            {
                return _logService;
            }
        }

        /// <summary>
        /// Gets <see cref="IMapViewAccessor"/> instance.
        /// </summary>
        public MapViewAccessor MapViewAccessor
        {
            get
            {
                return _mapViewAccessor;
            }
        }

        /// <summary>
        /// Gets or sets layer service instance.
        /// </summary>
        public MapViewLayers LayerService
        {
            get
            {
                return _layerService;
            }

            set
            {
                _layerService = value;
            }
        }

        /// <summary>
        /// Gets or sets <see cref="IMapBookmarkManager"/>
        /// </summary>
        public MapBookmarkManager MapBookmarkManager
        {
            get
            {
                return _mapBookmarkManager;
            }

            set
            {
                _mapBookmarkManager = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [map overview mode].
        /// </summary>
        public bool MapOverviewMode
        {
            get
            {
                return _mapOverviewMode;
            }

            set
            {
                _mapOverviewMode = value;
                // Overview mode lowers drawing quality and leaving it restores it.
                this.View.SetMapDrawingQuality(!_mapOverviewMode);
            }
        }
        #endregion

        #region cab
        /// <summary>
        /// Called when [view ready].
        /// </summary>
        public override void OnViewReady()
        {
            // Managers are created in OnViewSet but only initialised once a work item exists; the
            // accessor and layer service come first.
            if (this.WorkItem != null)
            {
                this._mapViewAccessor.Initialize(this);
                this._layerService.Initialize(this);
                this._adornmentsManager.Initialize(this);
                this._backgroundMapManager.Initialize(this);
                this._mapViewValidation.Initialize(this);
                this._customOverlaysManager.Initialize(this);
                this._csMapManager.Initialize(this);
                this._wdMapManager.Initialize(this);
            }

            base.OnViewReady();
        }

        /// <summary>
        /// The on view set.
        /// </summary>
        protected override void OnViewSet()
        {
            // Services must be fetched before the managers are built, and ActiveModel is pointed
            // at this presenter here.
            this.InitializingServices();

            this._adornmentsManager = new AdornmentsManager();
            this._backgroundMapManager = new BackgroundMapManager();
            this._mapViewValidation = new MapViewValidation();
            this._customOverlaysManager = new CustomOverlaysManager();
            this._csMapManager = new CSMapManager();
            this._wdMapManager = new WDMapManager();

            // the root tool bar item is from MapToolManager
            this._mapToolManager = new MapToolManager { MapPresenter = this };
            this._mapToolManager.CreateMapToolsRibbonItems();

            // Runs after the tool manager has built its ribbon items, because the view adds those
            // items to its toolbar.
            this.View.AddMapToolBarItems();
        }

        /// <summary>
        /// Initializing data services.
        /// </summary>
        public void InitializingServices()
        {
            try
            {
                ActiveModel.MapPresenter = this;
                // Each Get with true requires the service to be registered, so a missing one lands
                // in the catch below.
                this._dataTables = this.WorkItem.Services.Get<IDataTableContainer>(true);
                this._mapViewAccessor = (MapViewAccessor)this.WorkItem.Services.Get<IMapViewAccessor>(true);
                this._layerService = (MapViewLayers)this.WorkItem.Services.Get<IMapViewLayers>(true);
                this._mapBookmarkManager = (MapBookmarkManager)this.WorkItem.Services.Get<IMapBookmarkManager>(true);
            }
            catch (Exception e)
            {
                MessageBox.Show("Get data module table container failed.");
                if (e.InnerException != null)
                {
                    throw e.InnerException;
                }

                throw;
            }

            // Fetched without requiring it, so this may be null if no log service is registered.
            this._logService = this.WorkItem.Services.Get<ILogService>();
            this._stopWatch = new Stopwatch();
        }
        
        /// <summary>
        /// Called before the view is closed.
        /// </summary>
        public override void OnCloseView()
        {
            CloseView();
        }
        #endregion

        /// <summary>
        /// GetSmartPartInfo
        /// </summary>
        /// <param name="smartPartInfoType">Type of the smart part info.</param>
        /// <returns>ISmartPartInfo instance.</returns>
        internal ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            ISmartPartInfo info = (ISmartPartInfo)Activator.CreateInstance(smartPartInfoType);
            info.Title = "Map";
            info.Description = "Map editor tab";
            return info;
        }

        #region IDataSource
        /// <summary>
        /// Gets the feature count.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>The featue count.</returns>
        public long GetFeatureCount(string tableName)
        {
            long numOfRows = this.DataSource.GetNumberOfRows(tableName, null);
            return numOfRows;
        }

        /// <summary>
        /// Gets the column names.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>List of column names.</returns>
        public Dictionary<string, Type> GetColumnNames(string tableName)
        {
            Dictionary<string, Type> fieldInfo = this.DataSource.GetFieldInfo(tableName);
            return fieldInfo;
        }

        /// <summary>
        /// Gets the column value.
        /// </summary>
        /// <param name="idColumnName">Name of the id column.</param>
        /// <returns> The value.</returns>
        public string GetColumnValue(string idColumnName)
        {
            return this.DataSource.GetString(idColumnName);
        }

        /// <summary>
        /// Gets the geometry container from data source in *.sqlite data base file.
        /// </summary>
        /// <param name="reader">The reader</param>
        /// <param name="idColumnName">Name of the id column.</param>
        /// <returns>The GeometryContainer.</returns>
        public GeometryContainer GetGeometryContainerFromDataSourceEx(object reader, string idColumnName)
        {
            long fieldOffset = 0;
            var buffer = new byte[256];

            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                while (true)
                {
                    // Only column 0 of the open reader is read as geometry, so the query behind
                    // the reader must select the WKB column first; a null geometry stops the loop
                    // with nothing written.
                    if (DataSource.IsDBNullEx(reader, 0))
                    {
                        break;
                    }

                    // The blob is read in chunks of up to 256 bytes from the running offset; a 600
                    // byte geometry takes reads of 256, 256 and 88 bytes, then a read of 0 ends
                    // the loop.
                    long readSize = DataSource.GetBytesEx(reader, 0, fieldOffset, buffer, 0, 256);

                    if (readSize == 0)
                    {
                        break;
                    }

                    writer.Write(buffer, 0, (int)readSize);
                    fieldOffset += readSize;
                }

                // A zero offset means the geometry was null or empty, and the caller gets null
                // rather than a container.
                if (fieldOffset == 0)
                {
                    // some thing is wrong..
                    return null;
                }

                var geometryContainer = new GeometryContainer { WKB = ms.ToArray(), Name = DataSource.GetStringEx(reader, idColumnName) };
                
                return geometryContainer;
            }
        }

        /// <summary>
        /// Gets the geometry container from DataSource.
        /// </summary>
        /// <param name="idColumnName">Name of the id column.</param>
        /// <param name="columnNames">List of column names.</param>
        /// <returns> The<paramref name="GeometryContainer"/> return object. </returns>
        public GeometryContainer GetGeometryContainerFromDataSource(string idColumnName, IEnumerable<string> columnNames = null)
        {
            long fieldOffset = 0;

            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                while (true)
                {
                    // Reads column 0 of the shared reader opened by
                    // OpenBoundingBoxFeatureCollection, which puts the WKB column first when the
                    // data source names one.
                    if (this.DataSource.IsDBNull(0))
                    {
                        break;
                    }

                    // The shared buffer is reused for every row, so this method must not run on
                    // two readers at once; each pass copies up to GeometryBufferSize bytes into
                    // the stream before the next read overwrites it.
                    long readSize = this.DataSource.GetBytes(0, fieldOffset, this._buffer, 0, GeometryBufferSize);

                    if (readSize == 0)
                    {
                        break;
                    }

                    writer.Write(this._buffer, 0, (int)readSize);
                    fieldOffset += readSize;
                }

                if (fieldOffset == 0)
                {
                    // some thing is wrong..
                    return null;
                }

                var geometryContainer = new GeometryContainer { WKB = ms.ToArray(), Name = this.DataSource.GetString(idColumnName) };

                // Column values are read in the order given and added to the container in the same
                // order, so ColumnNames and ColumnValues stay index-aligned.
                if (columnNames != null)
                {
                    foreach (var fieldName in columnNames)
                    {
                        geometryContainer.ColumnNames.Add(fieldName);
                        geometryContainer.ColumnValues.Add(this.DataSource.GetString(fieldName));
                    }
                }

                return geometryContainer;
            }
        }

        /// <summary>
        /// Gets the geometry container.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="muid">The muid.</param>
        /// <returns> The<paramref name="GeometryContainer"/> return object. </returns>
        public GeometryContainer GetGeometryContainer(string tableName, string muid)
        {
            // A null id gives null without querying.
            if (muid == null)
            {
                return null;
            }

            var parameters = new Dictionary<string, object>()
            {
                { "@MUID", muid }
            };

            var whereSqlStr = string.Format(CultureInfo.InvariantCulture, "{0} = @MUID", "MUID");
            var dictionary = this.DataSource.GetMuidGeometriesWhereAndOrdered(tableName, whereSqlStr, null, true, parameters);

            // The query is filtered on the id, so the result holds at most this one entry or none.
            if (dictionary.ContainsKey(muid))
            {
               var geometryContainer = new GeometryContainer { WKB = dictionary[muid], Name = muid };
               return geometryContainer;
            }

            return null;
        }

        /// <summary>
        /// Closes the feature collection.
        /// </summary>
        public void CloseFeatureCollection()
        {
            this.DataSource.CloseSqlReader();
        }

        /// <summary>
        /// Opens the feature collection.
        /// </summary>
        /// <returns>Whether has the feature.</returns>
        public bool HasFeatureInFeatureCollection()
        {
            return this.DataSource.Read();
        }

        /// <summary>
        /// Opens the bounding box feature collection.
        /// </summary>
        /// <param name="columnNames">List of column names.</param>
        /// <param name="idColumnName">Name of the id column.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="boundingBox">The bounding box.</param>
        public void OpenBoundingBoxFeatureCollection(IEnumerable<string> columnNames, string idColumnName, string tableName, RectangleShape boundingBox)
        {
            var sharedRectangle = MapUtils.GetRectangle(boundingBox);
            var wkbCol = DataSource.GetWKBColumnName();
            var bbSql = this.DataSource.GetWhereSqlForFeaturesIntersectingBoundingBox(tableName, sharedRectangle);

            var concatColumnNames = new StringBuilder();
            if (columnNames != null)
            {
                foreach (string name in columnNames)
                {
                    // Each extra column gets a leading comma so it follows the id column, giving
                    // for example "MUID ,Diameter,Length".
                    concatColumnNames.Append(",");
                    concatColumnNames.Append(name);
                }
            }

            string sqlQuery;
            // Without a named WKB column only the id and extra columns are selected; with one it
            // comes first so the geometry readers find it at column 0.
            if (string.IsNullOrEmpty(wkbCol))
            {
                sqlQuery = string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT {0} {1} FROM {2} WHERE {3} AND Active = 1",
                    idColumnName,
                    concatColumnNames,
                    tableName,
                    bbSql);
            }
            else
            {
                sqlQuery = string.Format(
                    CultureInfo.InvariantCulture,
                    "SELECT {0}, {1} {2} FROM {3} WHERE {4} AND Active = 1",
                    wkbCol,
                    idColumnName,
                    concatColumnNames,
                    tableName,
                    bbSql);
            }

            DataSource.ExecuteSqlReader(sqlQuery, null);
        }

        /// <summary>
        /// Opens the bounding box feature collection.
        /// </summary>
        /// <param name="idColumnName">Name of the id column.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="boundingBox">The bounding box.</param>
        /// <param name="connection">The database connection.</param>
        /// <returns>A SQL result set.</returns>
        public object OpenBoundingBoxFeatureCollectionEx(string idColumnName, string tableName, RectangleShape boundingBox, object connection)
        {
            var sharedRectangle = MapUtils.GetRectangle(boundingBox);
            var wkbCol = DataSource.GetWKBColumnName();
            var bbSql = this.DataSource.GetWhereSqlForFeaturesIntersectingBoundingBox(tableName, sharedRectangle);

            // This variant takes its own connection and returns the reader, so several layers can
            // read at once without sharing the data source's single reader.
            var sqlQuery = string.Format(
                CultureInfo.InvariantCulture,
                "SELECT {0}, {1} FROM {2} WHERE {3} AND Active = 1",
                wkbCol,
                idColumnName,
                tableName,
                bbSql);

            return DataSource.ExecuteSqlReaderEx(connection, sqlQuery, null);
        }

        /// <summary>
        /// Gets the amount of features in a given <paramref name="boundingBox"/>
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="boundingBox">The bounding box.</param>
        /// <returns>long value of with homw many features intersecting with the bounding box.</returns>
        public long GetBoundingBoxFeatureCount(string tableName, RectangleShape boundingBox)
        {
            // Timing is logged at verbose level only; the shared stopwatch means these timings are
            // not meant for overlapping calls.
            this._stopWatch.Restart();
            var sharedRectangle = MapUtils.GetRectangle(boundingBox);
            var bbSql = this.DataSource.GetWhereSqlForFeaturesIntersectingBoundingBox(tableName, sharedRectangle);

            var intersectionCount = this._dataTables.DataSource.GetNumberOfRows(tableName, bbSql);
            this._stopWatch.Stop();
            this._logService.AddToView(string.Format("{0} Query intersection count = {1}, time: {2:#.##}", tableName, intersectionCount, this._stopWatch.Elapsed.TotalMilliseconds), TraceEventType.Verbose);
            return intersectionCount;
        }

        /// <summary>
        /// Returns a list with muids from tablename supplied using a boundingbox to extract data.
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <param name="rectangle">Rectangle shape of the boundingbox.</param>
        /// <returns>List of muids from database.</returns>
        public List<string> GetBoxIntersectingMUIDs(string tableName, RectangleShape rectangle)
        {
            this._stopWatch.Restart();
            var sharedRectangle = MapUtils.GetRectangle(rectangle);

            var muids = this.DataSource.GetBoxIntersectingMuids(tableName, sharedRectangle);
            this._stopWatch.Stop();

            this._logService.AddToView(string.Format("{0} GetBoxIntersectingMUIDs time: {1:#.##}, muids count: {2}", tableName, this._stopWatch.Elapsed.TotalMilliseconds, muids.Count), TraceEventType.Verbose);
            return muids;
        }

        /// <summary>
        /// Gets the geometry of the selection polygon.
        /// </summary>
        /// <param name="polygon">The selection polygon.</param>
        /// <returns>The geometry of the <paramref name="polygon"/>.</returns>
        public IPolygon GetPolygon(PolygonShape polygon)
        {
            if (polygon != null)
            {
                return GeoAPIHelper.GetIPolygonFromWKB(polygon.GetWellKnownBinary(), false);
            }

            return null;
        }

        /// <summary>
        /// Gets the table spatial extent.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>The spatial extent of the <paramref name="tableName"/>.</returns>
        public RectangleShape GetTableExtent(string tableName)
        {
            if (this.DataSource == null)
            {
                return null;
            }

            byte[] wkbExtent;
            try
            {
                // Any failure reading the extent is treated as no extent, as is a null result.
                wkbExtent = this.DataSource.GetBoundingBox(tableName);
            }
            catch (Exception)
            {
                return null;
            }

            if (wkbExtent == null)
            {
                return null;
            }

            var polygon = new RectangleShape(wkbExtent);
            return polygon;
        }

        /// <summary>
        /// Open the DataSource .
        /// </summary>
        /// <returns>Whether open is succeed.</returns>
        public bool OpenDataSource()
        {
            bool connectSucess = false;

            // if already open, then close
            this._dataSource.CloseDatabase();

            try
            {
                // Open the connection to the existing database
                connectSucess = this._dataSource.OpenDatabase();
            }
            catch (Exception ex)
            {
                // A failed open is shown to the user and reported as false.
                MessageBox.Show(ex.Message);
            }

            return connectSucess;
        }
        #endregion

        /// <summary>
        /// Called when [active model changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LANNOLOR.Flooding.Interface.DataModule.DataEventArgs{DataModel}"/> instance containing the event data.</param>
        [EventSubscription("topic://Shell/ActiveModelChanged", ThreadOption.UserInterface)]
        public void OnActiveModelChanged(object sender, DataEventArgs<MUModelOption> e)
        {
            ((IViewComm)this.View).ClearViewData();

            this._mapToolManager.ResetMapTools();

            ((IViewComm)this.View).RestoreViewData(InvokeReason.ActiveModelChanged);
        }

        /// <summary>
        /// Called when [data base changing].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DbChangeEventArgs"/> instance containing the event data.</param>
        [EventSubscription("DataBaseChanging", ThreadOption.UserInterface)]
        public void OnDataBaseChanging(object sender, DbChangeEventArgs e)
        {
            ((IViewComm)this.View).ClearViewData();
            // The map connection belongs to the old data source and is closed through it before
            // the reference is dropped; once _dataSource is null it could no longer be closed.
            if (_mapSqlLayerConnection != null)
            {
                _dataSource.CloseDBConnection(_mapSqlLayerConnection);
                _mapSqlLayerConnection = null;
            }

            // Stays null until OnDataBaseChanged sets the new data source, so map queries between
            // the two events would find no data source.
            _dataSource = null;
            this._mapToolManager.ResetMapToolsStatus();
        }

        /// <summary>
        /// Called when [data base changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LANNOLOR.Welrilio.Infrastructure.Interface.DbChangeEventArgs"/> instance containing the event data.</param>
        [EventSubscription("DataBaseChanged", ThreadOption.UserInterface)]
        public void OnDataBaseChanged(object sender, DbChangeEventArgs e)
        {
            // Only PostGIS and SpatiaLite are handled; any other type leaves _dataSource
            // unchanged.
            switch (e.DBType)
            {
                case DBTypes.PostGIS:
                    this._dataSource = this.WorkItem.Services.Get<IDataSourcePostGIS>();
                    break;
                case DBTypes.SpatiaLite:
                    this._dataSource = this.WorkItem.Services.Get<IDataSourceSpatiaLite>();
                    break;
            }

            ((IViewComm)this.View).RestoreViewData(e.Reason);
            // Flooding handlers are hooked only when the database itself changed, not for other
            // restore reasons.
            if (e.Reason == InvokeReason.DataBaseChanged)
            {
                this._floodingService = this.WorkItem.Services.Get<IFloodingService>(true);

                // Old handlers are removed first so that reopening a database does not leave this
                // presenter subscribed twice to the same lists; removal only runs when all four
                // were set before.
                if (this._gridDef != null && this._meshDef != null && this._m21Boundaries != null && this._m21FMBoundaries != null)
                {
                    this._gridDef.GridDefinitionChanged -= new EventHandler<FloodingDataChangedEventArgs>(this.OnFloodingMeshDefinitionChanged);
                    this._meshDef.MeshDefinitionChanged -= new EventHandler<FloodingDataChangedEventArgs>(this.OnFloodingMeshDefinitionChanged);
                    this._m21Boundaries.BoundaryDataChanged -= new EventHandler<FloodingDataChangedEventArgs>(this.OnFloodingBoundaryChanged);
                    this._m21FMBoundaries.BoundaryDataChanged -= new EventHandler<FloodingDataChangedEventArgs>(this.OnFloodingBoundaryChanged);
                }

                // The new flooding objects are taken from the service after unsubscribing, so the
                // old ones no longer call back into the map.
                this._gridDef = this._floodingService.GridDefinition;
                this._meshDef = this._floodingService.MeshDefinition;
                this._m21Boundaries = this._floodingService.M21Container.Boundaries;
                this._m21FMBoundaries = this._floodingService.M21FMContainer.Boundaries;
                this._gridDef.GridDefinitionChanged += new EventHandler<FloodingDataChangedEventArgs>(this.OnFloodingMeshDefinitionChanged);
                this._meshDef.MeshDefinitionChanged += new EventHandler<FloodingDataChangedEventArgs>(this.OnFloodingMeshDefinitionChanged);
                this._m21Boundaries.BoundaryDataChanged += new EventHandler<FloodingDataChangedEventArgs>(this.OnFloodingBoundaryChanged);
                this._m21FMBoundaries.BoundaryDataChanged += new EventHandler<FloodingDataChangedEventArgs>(this.OnFloodingBoundaryChanged);
                this._mapToolManager.ResetMapTools();
            }
        }

        /// <summary>
        /// Called when [project closing].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        [EventSubscription("topic://Shell/ProjectClosing", ThreadOption.Publisher)]
        public void OnProjectClosing(object sender, EventArgs e)
        {
            ActiveModel.ClearCustomLayers();
        }

        /// <summary>
        /// Called when [editor map pickup ID].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LANNOLOR.Welrilio.Infrastructure.Interface.EventArgs{IMUTable[]}"/> instance containing the event data.</param>
        [EventSubscription("EditorPickupNode", ThreadOption.UserInterface)]
        public void OnEditorMapPickupID(object sender, LANNOLOR.Welrilio.Infrastructure.Interface.EventArgs<IMUTable[]> e)
        {
            this._pickupModeEditor = sender;
            this.WorkItem.Workspaces["ShellMdiContentWorkspace"].Show(this.View);
            this.View.EnablePickupMode(e.Data);
        }

        /// <summary>
        /// Called when [flooding 2D boundary changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="FloodingDataChangedEventArgs"/> instance containing the event data.</param>
        private void OnFloodingBoundaryChanged(object sender, FloodingDataChangedEventArgs e)
        {
            // if update from map, return for circle loop
            if (_updateFloodingDataFromMap)
            {
                return;
            }

            if (sender is IM21BoundaryList)
            {
                // these method have no effect from map operation, but exist for other operation
                switch (e.Action)
                {
                    // Inserts and any unlisted action leave the grid boundary layer untouched.
                    case FloodingDataChangedAction.Insert:
                    default:
                        return;
                    case FloodingDataChangedAction.Delete:
                        // A delete redraws the boundary only when it is part of a replace or clean
                        // of a coordinate field or the geometry flag (the inner action is passed on,
                        // as for local polygons); other field deletes are ignored.
                        if ((e.AffectedInstanceInfo.Details.Action == FloodingDataChangedAction.Replace || e.AffectedInstanceInfo.Details.Action == FloodingDataChangedAction.Clean) &&
                            (e.AffectedInstanceInfo.Details.Name == "FromX" ||
                            e.AffectedInstanceInfo.Details.Name == "FromY" ||
                            e.AffectedInstanceInfo.Details.Name == "ToX" ||
                            e.AffectedInstanceInfo.Details.Name == "ToY" ||
                            e.AffectedInstanceInfo.Details.Name == "SourceX" ||
                            e.AffectedInstanceInfo.Details.Name == "SourceY" ||
                            e.AffectedInstanceInfo.Details.Name == "GeomUpdated"))
                        {
                            this._csMapManager.FloodingMapManager.UpdateM21Boundary(e.AffectedInstanceInfo.Details.Action, (IM21Boundary)e.AffectedInstanceInfo.Instance);
                            return;
                        }   

                        return;
                    case FloodingDataChangedAction.InsertNewMemoryObj:
                    case FloodingDataChangedAction.DeleteMemoryObj:
                        this._csMapManager.FloodingMapManager.UpdateM21Boundary(e.Action, (IM21Boundary)e.AffectedInstanceInfo.Instance);
                        return;
                    
                    case FloodingDataChangedAction.Clean:
                        // A clean of the whole list rebuilds the grid boundary layer from the
                        // sender.
                        this._csMapManager.FloodingMapManager.ResetGridBoundaryLayer((IM21BoundaryList)sender, true);
                        return;
                }
            }

            // A sender that is neither boundary list type falls through both checks and changes
            // nothing.
            if (sender is IM21FMBoundaryList)
            {
                switch (e.Action)
                {
                    case FloodingDataChangedAction.Insert:
                        return;
                    case FloodingDataChangedAction.Delete:
                        if ((e.AffectedInstanceInfo.Details.Action == FloodingDataChangedAction.Replace || e.AffectedInstanceInfo.Details.Action == FloodingDataChangedAction.Clean) &&
                            (e.AffectedInstanceInfo.Details.Name == "Location"
                            || e.AffectedInstanceInfo.Details.Name == "SourceX"
                            || e.AffectedInstanceInfo.Details.Name == "SourceY"
                            || e.AffectedInstanceInfo.Details.Name == "GeomUpdated"))
                        {
                            // Same rule as the grid boundaries, keyed on the location and source
                            // fields instead.
                            this._csMapManager.FloodingMapManager.UpdateM21FMBoundary(e.AffectedInstanceInfo.Details.Action, (IM21FMBoundary)e.AffectedInstanceInfo.Instance);
                            return;
                        }

                        break;
                    case FloodingDataChangedAction.InsertNewMemoryObj:
                    case FloodingDataChangedAction.DeleteMemoryObj:
                        this._csMapManager.FloodingMapManager.UpdateM21FMBoundary(e.Action, (IM21FMBoundary)e.AffectedInstanceInfo.Instance);
                        return;
                    case FloodingDataChangedAction.Clean:
                        this._csMapManager.FloodingMapManager.ResetMeshBoundaryLayer((IM21FMBoundaryList)sender, true);
                        break;
                }
            }
        }

        /// <summary>
        /// Called when [InMemMapObjOperation].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LANNOLOR.Welrilio.Infrastructure.Interface.InMemObjectOpEventArgs"/> instance containing the event data.</param>
        [EventSubscription("InMemMapObjOperation", ThreadOption.UserInterface)]
        public void OnInMemMapObjOperation(object sender, InMemObjectOpEventArgs e)
        {
            // Events this view raised itself are skipped so the selection does not echo back.
            if (sender == this.View)
            {
                return;
            }

            switch (e.Operation)
            {
                case InMemObjOperation.SelectThis:
                    // Only objects carrying an id are shown; others in the array are dropped.
                    string[] temp = ((object[])e.InMemObjects).OfType<IHasId>().Select(ar => ar.Id).ToArray();
                    MapToolFlooding2DBoundarySelect.ShowSelectionOnMap(temp);
                    break;
            }
        }

        /// <summary>
        /// Called when [modified flooding nodes grid changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="LANNOLOR.Flooding.Interface.DataModule.FloodingDataChangedEventArgs"/> instance containing the event data.</param>
        public void OnFloodingMeshDefinitionChanged(object sender, FloodingDataChangedEventArgs e)
        {
            if (_updateFloodingDataFromMap)
            {
                return;
            }

            // Arc changes are forwarded for every action with no field filter.
            if (sender is IArcList)
            {
                _csMapManager.FloodingMapManager.UpdateMeshArc(e.Action, (IArc)e.AffectedInstanceInfo.Instance);
                return;
            }

            if (sender is IPolygonIdentifierList)
            {
                switch (e.Action)
                {
                    case FloodingDataChangedAction.Delete:
                        // For local polygons a delete only counts as part of a replace or clean of
                        // X, Y or XY, and the inner action is passed on rather than Delete.
                        if ((e.AffectedInstanceInfo.Details.Action == FloodingDataChangedAction.Replace || e.AffectedInstanceInfo.Details.Action == FloodingDataChangedAction.Clean)
                            && (e.AffectedInstanceInfo.Details.Name == "X" ||
                            e.AffectedInstanceInfo.Details.Name == "Y" ||
                            e.AffectedInstanceInfo.Details.Name == "XY"))
                        {
                            _csMapManager.FloodingMapManager.UpdateMeshLocalPolygon(e.AffectedInstanceInfo.Details.Action, (IPolygonIdentifier)e.AffectedInstanceInfo.Instance);
                        }

                        break;
                    default:
                        _csMapManager.FloodingMapManager.UpdateMeshLocalPolygon(e.Action, (IPolygonIdentifier)e.AffectedInstanceInfo.Instance);
                        break;
                }
            }

            // grid is a different object, it only update in editor view, so need to reset whole layer which is update in map operation
            else if (sender is IGridDefinition)
            {
                // Only changes to extent, spacing, rotation or a whole transaction reset the grid
                // extent; other grid properties leave the map as it is.
                switch (e.Name)
                {
                    case "Easting":
                    case "Northing":
                    case "UpperRightNorthing":
                    case "UpperRightEasting":
                    case "CellYSpacing":
                    case "CellXSpacing":
                    case "CoarseFineCellSpacingRatio":
                    case "ProjNYCRotation":
                    case "Transaction":
                        _csMapManager.FloodingMapManager.ResetGridExtent((IGridDefinition)sender, true);
                        break;
                }
            }
        }

        #region MyMapFuncs
        /// <summary>
        /// Ids the object picked.
        /// </summary>
        /// <param name="muid">The muid.</param>
        public void MapObjectIDPickedup(string muid)
        {
            this.View.DisablePickupMode();
            try
            {
                // The picked id goes back with the editor that asked for it as sender, so the
                // requesting editor can match the reply.
                WorkItem.EventTopics["MapNodePickedup"].Fire(_pickupModeEditor, new LANNOLOR.Welrilio.Infrastructure.Interface.EventArgs<string>(muid), null, PublicationScope.Global);
            }
            catch (EventTopicException ex)
            {
                // The first handler exception is rethrown so callers see the real error instead of
                // the broker wrapper.
                if (ex.Exceptions.Count > 0)
                {
                    throw ex.Exceptions[0];
                }
                
                throw;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Disposal closes the map connection before the database, while the data source that
            // opened it is still there.
            if (this._dataSource != null)
            {
                if (_mapSqlLayerConnection != null)
                {
                    _dataSource.CloseDBConnection(_mapSqlLayerConnection);
                    _mapSqlLayerConnection = null;
                }

                _dataSource.CloseDatabase();
            }
        }
        #endregion

        /// <summary>
        /// Gets the in out links by node id.
        /// One of both of node are not unique
        /// If the from node and the to node is the same, the link value also counted twice
        /// </summary>
        /// <param name="muidNode">The muid node.</param>
        /// <param name="inLinks">The in links.</param>
        /// <param name="outLinks">The out links.</param>
        public void GetInOutLinksByNodeId(string muidNode, out List<string> inLinks, out List<string> outLinks)
        {
            IMSMLinkTable linkTable = (IMSMLinkTable)this._dataTables["msm_Link"];
            linkTable.GetInOutMuidsByNodeID(muidNode, out inLinks, out outLinks);
        }

        /// <summary>
        /// Gets the connected links by link id.
        /// Not eliminate the duplicate link id
        /// </summary>
        /// <param name="muidLink">The muid link.</param>
        /// <param name="conLinks">The con links.</param>
        /// <param name="fromNode">From node.</param>
        /// <param name="toNode">To node.</param>
        public void GetConnectedLinksByLinkId(string muidLink, out List<string> conLinks, out string fromNode, out string toNode)
        {
            IMSMLinkTable linkTable = (IMSMLinkTable)this._dataTables["msm_Link"];
            // Links at both ends are gathered, so a link touching a node twice can appear more
            // than once; only the starting link itself is removed.
            fromNode = linkTable.GetString(muidLink, "_FromNodeID");
            toNode = linkTable.GetString(muidLink, "_ToNodeID");
            conLinks = new List<string>();

            List<string> inLinksFrom, outLinksFrom;
            linkTable.GetInOutMuidsByNodeID(fromNode, out inLinksFrom, out outLinksFrom);
            conLinks.AddRange(inLinksFrom);
            conLinks.AddRange(outLinksFrom);
            List<string> inLinksTo, outLinksTo;
            linkTable.GetInOutMuidsByNodeID(toNode, out inLinksTo, out outLinksTo);
            conLinks.AddRange(inLinksTo);
            conLinks.AddRange(outLinksTo);
            // Removes every copy of the starting link, including ones found at both of its end
            // nodes.
            conLinks.RemoveAll(s => s == muidLink);
        }

        /// <summary>
        /// Called when [show validation].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="LANNOLOR.Welrilio.Infrastructure.Interface.EventArgs{List{IValidationItem}}"/> instance containing the event data.</param>
        [EventSubscription("topic://SimulationModule/ShowEngineValidation", ThreadOption.UserInterface)]
        public void OnShowValidation(object sender, LANNOLOR.Welrilio.Infrastructure.Interface.EventArgs<List<IValidationItem>> args)
        {
            this._mapViewValidation.ValidationItems = args.Data;

            // talking to engines through setup new mapview not active, need to clear the validation icons
            if (this.View.ShowValidation)
            {
                this._mapViewValidation.ShowEngineValidation();
                this._mapViewValidation.RefreshValidationOverlay();
            }
        }

        /// <summary>
        /// Called when [data tables validation completed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="LANNOLOR.Welrilio.Infrastructure.Interface.EventArgs{IEnumerable{IMUTable}}"/> instance containing the event data.</param>
        [EventSubscription("DataTablesValidationCompleted", ThreadOption.UserInterface)]
        public void OnDataTablesValidationCompleted(object sender, LANNOLOR.Welrilio.Infrastructure.Interface.EventArgs<IEnumerable<IMUTable>> args)
        {
           this.View.ShowDataTableValidation();
        }

        /// <summary>
        /// Called when [data tables validation updated].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="LANNOLOR.Welrilio.Infrastructure.Interface.EventArgs{List{TableValidationInfo}}"/> instance containing the event data.</param>
        [EventSubscription("DataTablesValidationUpdated", ThreadOption.UserInterface)]
        public void OnDataTablesValidationUpdated(object sender, LANNOLOR.Welrilio.Infrastructure.Interface.EventArgs<List<TableValidationInfo>> args)
        {
            this.View.UpdateDataTableValidation(args.Data);
        }

        /// <summary>
        /// Apply the basic map visibility and bingkground map settings when workbench start.
        /// </summary>
        public void ApplyBasicMapSettings()
        { 
            ISetupDataAccessor setupDataAccessor = this.WorkItem.Services.Get<ISetupDataAccessor>();
            if (setupDataAccessor == null)
            {
                return;
            }

            this.BackgroundMapManager.CoordinateSystemUpdated();
        }

        /// <summary>
        /// Apply the layers style  
        /// </summary>
        public void ApplyLayerStyleFromSymbology()
        {
            ISymbologyDataAccessor d = (ISymbologyDataAccessor)this.WorkItem.Services.Get<ISymbologyDataAccessor>(); 
            if (d == null)
            {
                return;
            }

            Dictionary<string, IProjectData> symbologies = d.GetAllBackNodeData() ;
            ApplySymbology(symbologies);

            // layer orders
            List<KeyValuePair<string, List<string>>> layers = d.GetLayerOrder();
            ApplyLayerReorder(layers);
        }

        /// <summary>
        /// Applies the symbology.
        /// </summary>
        /// <param name="symbologies">The symbologies.</param>
        public void ApplySymbology(Dictionary<string, IProjectData> symbologies)
        {
            this._stopWatch.Restart();
            foreach (var pair in symbologies)
            {
                // Entries with an empty key are skipped and not applied.
                if (!string.IsNullOrEmpty(pair.Key))
                {
                    ActiveModel.ApplySymbology(pair.Key, pair.Value);
                }
            }

            // The legend is rebuilt from the full dictionary, including entries skipped above.
            this._adornmentsManager.BuildLegend(symbologies);
            this._stopWatch.Stop();
            this._logService.AddToView($"Apply symbology time: {this._stopWatch.ElapsedMilliseconds}", TraceEventType.Verbose);
        }

        /// <summary>
        /// Applies the layer reorder.
        /// </summary>
        /// <param name="layers">The layers.</param>
        private void ApplyLayerReorder(List<KeyValuePair<string, List<string>>> layers)
        {
            this._stopWatch.Restart();
            ActiveModel.ApplyLayerReorder(layers);

            this._stopWatch.Stop();
            this._logService.AddToView($"Apply symbology time: {this._stopWatch.ElapsedMilliseconds}", TraceEventType.Verbose);
        }

        /// <summary>
        /// Called when [symbology remove layer event].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event data holding the removed symbology layers.</param>
        [EventSubscription("topic://SymbologyViewModule/SymbologyRemoveLayerEvent", ThreadOption.UserInterface)]
        public void OnSymbologyRemoveLayerEvent(object sender, Microsoft.Practices.CompositeUI.Utility.DataEventArgs<Dictionary<string, IProjectData>> args)
        {
            foreach (var pair in args.Data)
            {
                if (!string.IsNullOrEmpty(pair.Key))
                {
                    ActiveModel.RemoveCustomLayer(pair.Key);
                }
            }

            View.ResetOverlaysRefresh(null);
        }

        /// <summary>
        /// Called when [node property symbology updated].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event data holding the modified symbologies.</param>
        [EventSubscription("topic://Symbology/SymbologySettingModified", ThreadOption.UserInterface)]
        public void OnSymbologySettingModified(object sender, Microsoft.Practices.CompositeUI.Utility.DataEventArgs<Dictionary<string, IProjectData>> args)
        {
            ApplySymbology(args.Data);
           
            View.ResetOverlaysRefresh(null);
        }

        /// <summary>
        /// Called when [update symbology property].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event data holding the symbologies to refresh.</param>
        [EventSubscription("topic://Symbology/RefreshPalatteClassifyValue", ThreadOption.UserInterface)]
        public void OnRefreshPalatteClassifyValue(object sender, Microsoft.Practices.CompositeUI.Utility.DataEventArgs<Dictionary<string, IProjectData>> args)
        {
            foreach (var pair in args.Data)
            {
                this._customOverlaysManager.RefreshPalatteClassifyValue(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Called when [layer order changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event data holding the new layer order.</param>
        [EventSubscription("topic://SymbologyViewModule/SymbologyLayerOrderChangedEvent", ThreadOption.UserInterface)]
        public void SymbologyLayerOrderChanged(object sender, Microsoft.Practices.CompositeUI.Utility.DataEventArgs<List<KeyValuePair<string, List<string>>>> args)
        {
            this.ApplyLayerReorder(args.Data);
            View.ResetOverlaysRefresh(null);
        }

        /// <summary>
        /// Called when [setup PropertyChanged].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="LANNOLOR.Welrilio.Infrastructure.Interface.Interface.ProjectDataPropertyChangedEventArgs" /> instance containing the event data.</param>
        [EventSubscription("topic://EventBrokerNode/SetupBackNodePropertyChanged", ThreadOption.UserInterface)]
        public void OnSetupPropertyChanged(object sender, ProjectDataPropertyChangedEventArgs args)
        {
            var nodeType = sender as string;
             
            if (nodeType != null)
            {
                switch (nodeType)
                {
                    case "CoorSys":
                        break;
                    default:
                        break;
                }
            }
        }

        #region m1dParams at csFloodingMapManager control faceOverlay/ edge overlay
        /// <summary>
        /// Called when [m1 d settings update].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        [EventSubscription("topic://Navigator/M1DSettingsUpdateEvent", ThreadOption.UserInterface)]
        public void OnM1DSettingsUpdate(object sender, PropertyChangedEventArgs args)
        {
            // Only the 2D overland switch redraws the flooding overlays.
            if (args.PropertyName == "Enable2DOverland")
            {
                this.View.ResetOverlaysRefresh(this._csMapManager.FloodingMapManager.FloodingMapOverlays.Values.ToArray());
            }
        } 
        #endregion

        /// <summary>
        /// Create a database connnection ( the database maybe postgis or spatialite) and then open it.
        /// you must calling closeDBConnection to close it
        /// </summary>
        /// <returns>
        /// the database connection
        /// </returns>
        public object CreateDBConnetion()
        {
            return DataSource.CreateOpenDBConnection();
        }

        #region register workspace event
        /// <summary>
        /// Registers the smart part activated.
        /// </summary>
        /// <param name="workItem">The work item.</param>
        public static void RegisterSmartPartActivated(WorkItem workItem)
        {
            // Nothing is registered if the shell workspace is absent.
            if (workItem.Workspaces.Contains("ShellMdiContentWorkspace"))
            {
                workItem.Workspaces["ShellMdiContentWorkspace"].SmartPartActivated += OnMidSmartPartActivated;
            }
        }

        /// <summary>
        /// Called when [mid smart part activated].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="WorkspaceEventArgs"/> instance containing the event data.</param>
        private static void OnMidSmartPartActivated(object sender, WorkspaceEventArgs e)
        {
            // Only map views react; other smart parts in the workspace are ignored.
            IMapView smartPart = e.SmartPart as IMapView;
            if (smartPart == null)
            {
                return;
            }

            smartPart.MapViewActivated();
        }
        #endregion

        /// <summary>
        /// Asynchronously validate the datatables and update presentation layer.
        /// </summary>
        /// <param name="tablesToValidate">he list of <see cref="IMUTable"/> that be validated, 
        /// List of validation items to be updated, if null all datatables will be validated and the list will be cleared beforehand</param>
        /// <param name="showWait">Flag that indicates that we want a wait to be shown while the validation takes place</param>
        public void AsyncValidateDataTables(List<IMUTable> tablesToValidate = null, bool showWait = false)
        {
            this._dataTables.AsyncValidateDataTables(tablesToValidate, showWait);
        }

        /// <summary>
        /// Applies a background map from the BackgroundMapData object.
        /// </summary>
        /// <param name="backgroundMap">The background map item.</param>
        /// <param name="refresh">Refresh if true.</param>
        public void ApplyBackgroundMap(IProjectData backgroundMap, bool refresh = false)
        {
            if (backgroundMap is ProjectBackgroundMapData bgMap)
            {
                this._backgroundMapManager.BackgroundMapType = bgMap.MapType;
                this._backgroundMapManager.GoogleMapStyle = bgMap.GoogleMapStyle;
                this._backgroundMapManager.ShapeFileColorRamp = bgMap.ShapeFileColorRamp;
                // The type, style and colour ramp must be set before selecting, since selection
                // builds the background from them.
                this._backgroundMapManager.SelectBackgroundMap(bgMap.MapVisible, false);

                // The legend's background entry is cleared first and set again only for a
                // shapefile background.
                this._adornmentsManager.UpdateBackgroundMap(null);
                if (this._backgroundMapManager.BackgroundMapType == BackgroundMapType.Shapefile)
                {
                    this._adornmentsManager.UpdateBackgroundMap(this._backgroundMapManager.ShapeFileLayer);
                }

                if (refresh)
                {
                    MapToolBase.MapRefresh(new ThinkGeo.MapSuite.DesktopEdition.Overlay[]
                    {
                        this._backgroundMapManager.BackgroundMapOverlay,
                        this._backgroundMapManager.GoogleMapOvelay,
                        this._backgroundMapManager.MzGeoGridOverlay,
                        MapToolBase.AdornmentOverlay
                    });
                }
            }
        }
    }
}
