/*
 * Loads feature geometry for one database table as well-known binary and keeps each feature it
 * builds in a dictionary keyed by ID. Later queries therefore read geometry bytes only for IDs not
 * yet cached. The first full or bounding-box query after creation or ResetDbSource reads geometry
 * for every returned row. Later queries still run SQL to learn which active IDs match, but reuse
 * cached features. Bounding-box results leave out IDs in the exclusion set and IDs the map tool
 * selector holds as selected for this table. Committed transactions change only the dictionary,
 * never the database.
 */
namespace LANNOLOR.Welrilio.MapView.Views.FeatureLayers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using LANNOLOR.Welrilio.DataModule.Interface.Services;
    using LANNOLOR.Welrilio.MapView.Views.MapTools;
    using Generic.MikeZero.DFS;
    using SharedComponents;
    using ThinkGeo.MapSuite.Core;
    using Point2D = LANNOLOR.Welrilio.SharedComponents.Point2D;
    using PointShape = ThinkGeo.MapSuite.Core.PointShape;
    using Rectangle = LANNOLOR.Welrilio.SharedComponents.Rectangle; 
    using RectangleShape = ThinkGeo.MapSuite.Core.RectangleShape;

    /// <summary>
    /// 新しく作成したSqlFeatureSource
    /// </summary>
    internal class SqlFeatureSourceEx : FeatureSource
    {
        /// <summary>
        ///  表示地物の辞書
        /// </summary>
        private readonly Dictionary<string, Feature> _dictDispFeatures = new Dictionary<string, Feature>();

        /// <summary>
        /// ロック用オブジェクト
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// 読み込み用のバイト配列
        /// </summary>
        private readonly byte[] _buffer = new byte[1024];

        /// <summary>
        ///  _First time かどうか
        /// </summary>
        private bool _isFirstTime = true;

        /// <summary>
        /// Featurenのカウント
        /// </summary>
        private int _featureCount;

        /// <summary>
        /// Featureのリスト
        /// </summary>
        private HashSet<string> _featuresToExcludeFromDrawing;

        /// <summary>
        /// theMUIDの値のカラム名
        /// </summary>
        private string _idColumnName;

        /// <summary>
        /// プレゼンタの参照
        /// </summary>
        private MapViewPresenter _mapPresenter;

        /// <summary>
        /// クエリーの時間
        /// </summary>
        private double _queryTime;

        /// <summary>
        ///  _All クエリーの時間
        /// </summary>
        private double _queryTimeAll;

        /// <summary>
        /// SQLデータベースのテーブル名
        /// </summary>
        private string _tableName;

        /// <summary>
        /// データが含まれている境界ボックス
        /// </summary>
        private RectangleShape _wholeExtent;
        /// <summary>
        /// Reset to false at the start of each bounding-box query, and set to true when a row is
        /// skipped because it is selected.
        /// </summary>
        internal bool ExcludeSelectionDrawing;
        /// <summary>
        /// Invoked inside the lock after each full or bounding-box query with the table name, the
        /// last bounding-box time and the last full-query time.
        /// </summary>
        public Action<string, double, double> UpdateCoreDBQueryTime;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SqlFeatureSourceEx()
            : this(string.Empty,string.Empty)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="tableName">SQLデータベースのテーブル名</param>
        /// <param name="idColumnName">テーブルの「MUID」の値</param>
        public SqlFeatureSourceEx(string tableName, string idColumnName)
        {
            _tableName = tableName;
            _idColumnName = idColumnName;
        }

        #region FeatureSource override members

        /// <summary>
        /// 外部のデータ方法で更新・編集API<see cref="FeatureSource"/>クラスか確認する
        /// </summary> 
        public override bool IsEditable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// SqlServerのテーブル名
        /// </summary>
        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }

        /// <summary>
        /// トランザクションテーブルの主キーフィールド名
        /// </summary>
        public string IdColumnName
        {
            get { return _idColumnName; }
            set { _idColumnName = value; }
        }

        /// <summary>
        /// Featureのリスト
        /// </summary>
        public HashSet<string> FeaturesToExcludeFromDrawing
        {
            get { return _featuresToExcludeFromDrawing; }
            set { _featuresToExcludeFromDrawing = value; }
        }

        /// <summary>
        /// CutOffDiameterを指定します
        /// </summary>
        public double DisplayCutoffDiameter { get; set; }

        /// <summary>
        /// クエリー時間
        /// </summary>
        public double QueryTime
        {
            get { return _queryTime; }
        }

        /// <summary>
        /// Featureの数
        /// </summary>
        public int FeatureCount
        {
            // Set only by bounding-box queries. Full queries and single lookups leave it
            // unchanged.
            get { return _featureCount; }
        }

        #endregion

        /// <summary>
        ///       データのSourceからプロパティを取得/設定
        /// </summary>      
        public IDataSource DataSource
        {
            // Read through the presenter on every access. Without a presenter this throws rather
            // than returning null, so the null checks in the query methods only catch a presenter
            // that has no data source.
            get { return _mapPresenter.DataSource; }
        }

        /// <summary>
        /// データベースの接続
        /// </summary>
        public object DbConnection
        {
            // Passed unchanged to every reader and row-count call.
            get { return _mapPresenter.MapSqlLayerConnection; }
        }

        /// <summary>
        /// プレゼントの設定
        /// </summary>
        public MapViewPresenter MapPresenter
        {
            set { _mapPresenter = value; }
        }

        /// <summary>
        /// Work時のOpen
        /// </summary>
        protected override void OpenCore()
        {
        }

        /// <summary>
        /// コアのClose
        /// </summary>
        protected override void CloseCore()
        {
        }

        /// <summary>
        /// データソースからWell-Known BinaryでGeometryContainerを作成
        /// </summary>
        /// <param name="reader">データのソース</param>
        /// <param name="id">MUIDの値</param>
        /// <returns></returns>
        private GeometryContainer GetGeometryContainerFromDataSource(object reader, string id)
        {
            // dataIndex is both the offset of the next read and the running total of bytes copied.
            long dataIndex = 0;
            MemoryStream memStream = new MemoryStream();
            BinaryWriter outStream = new BinaryWriter(memStream);
            try
            {
                // Reads column 0 in chunks of up to 1024 bytes. Column 0 is the WKB column because
                // every SELECT here lists it first. Example: a 2,500-byte value reads 1024, 1024,
                // 452 and then 0, leaving dataIndex at 2500.
                while (true)
                {
                    long read;
                    // A DBNull geometry ends the loop before any read, so dataIndex stays 0 and
                    // the row produces no container.
                    if (DataSource.IsDBNullEx(reader, 0))
                        break;
                    // The shared _buffer is overwritten on each pass, and only the first read
                    // bytes of it are written out.
                    read = DataSource.GetBytesEx(reader, 0, dataIndex, _buffer, 0, 1024);
                    if (read == 0)
                        break;
                    outStream.Write(_buffer, 0, (int)read);
                    dataIndex += read;
                }
                // Null or zero-length geometry returns null, and every caller skips such rows.
                if (dataIndex == 0)
                    return null;

                GeometryContainer theContainer = new GeometryContainer();
                theContainer.WKB = memStream.ToArray();
                theContainer.Name = id;
                return theContainer;
            }
            finally
            {
                // The writer and stream are disposed even when a read throws. ToArray has already
                // copied the bytes for a successful result.
                outStream.Dispose();
                memStream.Dispose();
            }
        }

        /// <summary>
        /// データからすべてのFeaturesを作成
        /// </summary>
        /// <param name="returnFeatures">Featureのリスト</param>
        private void _CreateAllFeaturesFromDB(Collection<Feature> returnFeatures)
        {
            object reader = null;

            try
            {
                string wkbColumnName = DataSource.GetWKBColumnName();
                // Reads WKB and ID for every active row, with no spatial filter.
                reader = DataSource.ExecuteSqlReaderEx(DbConnection, "SELECT " + wkbColumnName + ", " + _idColumnName + "  FROM " + _tableName + " WHERE Active = 1", null);
                while (DataSource.ReadEx(reader))
                {
                    var id = DataSource.GetStringEx(reader, _idColumnName);
                    GeometryContainer theContainer = GetGeometryContainerFromDataSource(reader, id);
                    if (theContainer != null)
                    {
                        Feature returnFeature = CreateFeature(theContainer);
                        returnFeatures.Add(returnFeature);
                        // Dictionary.Add throws if an ID repeats in the result or is already
                        // cached.
                        _dictDispFeatures.Add(theContainer.Name, returnFeature);
                    }
                }
            }
            finally
            {
                DataSource.CloseSqlReaderEx(reader);
            }
        }

        /// <summary>
        /// データから <see cref="Feature"/>を作成
        /// </summary>
        /// <param name="muid">MUIDの値</param>
        /// <returns></returns>
        private Feature _CreateFeatureFromDB(string muid)
        {
            Feature returnFeature = null;
            object reader = null;

            try
            {
                // The flag is cleared before querying. After a single lookup, later full and
                // bounding-box queries take the dictionary path, and no full load happens until
                // ResetDbSource.
                _isFirstTime = false;
                string wkbColumnName = DataSource.GetWKBColumnName();

                // Only the WKB column is selected, and the feature is named with the muid passed
                // in. Single quotes are doubled and null becomes empty. Example: O'Hara becomes
                // 'O''Hara'.
                string sql = string.Format(System.Globalization.CultureInfo.InvariantCulture, "SELECT {0} FROM {2} WHERE Active = 1 AND {1} = '{3}' ",
                    wkbColumnName, _idColumnName, _tableName, (muid ?? string.Empty).Replace("'", "''"));
                reader = DataSource.ExecuteSqlReaderEx(DbConnection, sql, null);

                while (DataSource.ReadEx(reader))
                {
                    GeometryContainer theContainer = GetGeometryContainerFromDataSource(reader, muid);
                    if (theContainer != null)
                    {
                        returnFeature = CreateFeature(theContainer);
                        // Each matching row replaces returnFeature, so the last one is returned. A
                        // second row with the same ID makes Add throw.
                        _dictDispFeatures.Add(theContainer.Name, returnFeature);
                    }
                }
            }
            finally
            {
                DataSource.CloseSqlReaderEx(reader);
            }

            return returnFeature;
        }

        /// <summary>
        /// データから <see cref="Feature"/>を作成
        /// </summary>
        /// <param name="whereSql">データ・テーブル行を制限するためのSqlタイプの表現です。</param>
        /// <returns>地物のリスト</returns>
        private List<Feature> _CreateFeaturesFromDB(string whereSql)
        {
            var returnFeatures = new List<Feature>();
            object reader = null;

            // An empty filter returns an empty list without querying and without clearing the
            // first-load flag.
            if (string.IsNullOrEmpty(whereSql))
                return returnFeatures;

            try
            {
                _isFirstTime = false;
                string wkbColumnName = DataSource.GetWKBColumnName();

                // The caller's filter is wrapped in parentheses so an OR inside it cannot escape
                // the Active = 1 condition.
                string sql = string.Format(System.Globalization.CultureInfo.InvariantCulture, "SELECT {0}, {1} FROM {2} WHERE Active = 1 AND ({3})",
                    wkbColumnName, _idColumnName, _tableName, whereSql);
                reader = DataSource.ExecuteSqlReaderEx(DbConnection, sql, null);

                while (DataSource.ReadEx(reader))
                {
                    string id = DataSource.GetStringEx(reader,_idColumnName);
                    GeometryContainer theContainer = GetGeometryContainerFromDataSource(reader, id);
                    if (theContainer != null)
                    {
                        Feature returnFeature = CreateFeature(theContainer);
                        _dictDispFeatures.Add(theContainer.Name, returnFeature);
                        returnFeatures.Add(returnFeature);
                    }
                }
            }
            finally
            {
                DataSource.CloseSqlReaderEx(reader);
            }

            return returnFeatures;
        }

        /// <summary>
        /// 派生クラスから、指定されたカラムの名前を含んだ地物のすべてを取得します。
        /// </summary>
        /// <param name="columnNames">取得される地物のカラムの名前のリスト</param>
        /// <returns>地物のコレクション</returns>
        protected override Collection<Feature> GetAllFeaturesCore(IEnumerable<string> columnNames)
        {
            var returnFeatures = new Collection<Feature>();
            if (DataSource == null)
            {
                return returnFeatures;
            }

            // The stopwatch starts before the lock is taken, so the reported time includes any
            // wait for a concurrent query or edit.
            var sw = Stopwatch.StartNew();
            //データ変更時のスレッドのTimeoutの問題を解決すため
            //編集作業中にロックする
            Monitor.Enter(_locker);
            try
            {
            // The first call reads every geometry. Later calls read IDs and reuse cached features.
            if (_isFirstTime)
            {
                _CreateAllFeaturesFromDB(returnFeatures);
                _isFirstTime = false;
            }
            else
            {
                _QueryAllFeaturesFromDictionaryOrUpdateFromDB(returnFeatures);
            }
            // Only the full-query time is updated here. The last bounding-box time is reported
            // alongside it unchanged.
            _queryTimeAll = sw.Elapsed.TotalMilliseconds;
            if (UpdateCoreDBQueryTime != null)
                UpdateCoreDBQueryTime(_tableName, _queryTime, _queryTimeAll);
            }
            finally
            {
                Monitor.Exit(_locker);
            }
            return returnFeatures;
        }

        /// <summary>
        /// 辞書からクエリーまたはデータから更新
        /// </summary>
        /// <param name="returnFeatures">returnFeatureのリスト</param>
        private void _QueryAllFeaturesFromDictionaryOrUpdateFromDB(Collection<Feature> returnFeatures)
        {
            object reader = null;
            try
            {
                string wkbColumnName = DataSource.GetWKBColumnName();
                string sql = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "SELECT {0}, {1} FROM {2} WHERE Active = 1",
                    wkbColumnName, _idColumnName, _tableName);
                reader = DataSource.ExecuteSqlReaderEx(DbConnection, sql, null);
                // A cached ID returns the cached instance without reading its geometry bytes. A
                // changed geometry in the database stays stale until an edit commit replaces it or
                // ResetDbSource runs. Cached IDs that are no longer active are not returned,
                // because only rows from this query are looked up.
                while (DataSource.ReadEx(reader))
                {
                    string id = DataSource.GetStringEx(reader, _idColumnName);
                    if (_dictDispFeatures.ContainsKey(id))
                    {
                        Feature returnFeature = _dictDispFeatures[id];
                        returnFeatures.Add(returnFeature);
                    }
                    else
                    {
                        GeometryContainer theContainer = GetGeometryContainerFromDataSource(reader, id);
                        if (theContainer != null)
                        {
                            Feature returnFeature = CreateFeature(theContainer);
                            returnFeatures.Add(returnFeature);
                            _dictDispFeatures.Add(id, returnFeature);
                        }
                    }
                }
            }
            finally
            {
                DataSource.CloseSqlReaderEx(reader);
            }
        }

        /// <summary>
        /// 辞書またはデータベースから<see cref="Feature"/>取得
        /// </summary>
        /// <param name="muid">MUIDの値</param>
        /// <returns></returns>
        public Feature GetFeature(string muid)
        {
            // A null muid makes ContainsKey throw. The layer's GetFeature filters out null and
            // empty IDs before calling this.
            if (_dictDispFeatures.ContainsKey(muid))
                return _dictDispFeatures[muid];
            return _CreateFeatureFromDB(muid);
        }

        /// <summary>
        /// 辞書またはデータベースから<see cref="Feature"/>のリストを取得
        /// </summary>
        /// <param name="table">単位テーブル</param>
        /// <param name="muids">MUIDのリスト</param>
        /// <returns></returns>
        public List<Feature> GetFeatures(IMUTable table, IEnumerable<string> muids)
        {
            var returnFeatures = new List<Feature>();
            var notFoundFeatureList = new List<string>();

            // Cached features are added in input order. Features fetched for the rest follow in
            // the order the database returns them.
            foreach (var muid in muids)
            {
                if (_dictDispFeatures.ContainsKey(muid))
                    returnFeatures.Add(_dictDispFeatures[muid]);
                else
                    notFoundFeatureList.Add(muid);
            }

            // The filter is built on the literal column name MUID, not on IdColumnName.
            var whereSql = table.BuildWhereInContent("MUID", notFoundFeatureList, false);
            // When the filter comes back empty, _CreateFeaturesFromDB returns an empty list
            // without querying.
            returnFeatures.AddRange(_CreateFeaturesFromDB(whereSql));
            return returnFeatures;
        }

        /// <summary>
        /// 予約されたカラム名か確認する
        /// </summary>
        private bool IsReservedColumnName(string columnName)
        {
            // A case-sensitive comparison with the WKB column name keeps geometry bytes out of a
            // feature's column values.
            return (columnName == DataSource.GetWKBColumnName());
        }

        /// <summary>
        /// 派生クラスから、指定されたカラムの名前を含む境界ボックスにあるが、それらすべてを取得します。
        /// </summary>
        /// <param name="boundingBox">境界ボックス</param>
        /// <param name="columnNames">取得される地物のカラムの名前のリスト</param>
        /// <returns>地物のコレクション</returns>
        protected override Collection<Feature> GetFeaturesInsideBoundingBoxCore(RectangleShape boundingBox, IEnumerable<string> columnNames)
        {
            var returnFeatures = new Collection<Feature>();
            if (DataSource == null)
            {
                return returnFeatures;
            }

            // As in the full query, the timing includes the wait for the lock.
            var sw = Stopwatch.StartNew();

            //編集作業中にロックする
            Monitor.Enter(_locker);
            try
            {
            if (_isFirstTime)
            {
                _CreateFeaturesInBoundingBoxFromDB(returnFeatures, boundingBox);
                _isFirstTime = false;
            }
            else
            {
                _QueryFeaturesInBoundingBoxFromDictionaryOrUpdateFromDB(returnFeatures, boundingBox);
            }

            // Counts features after exclusion and selection filtering, which is what the layer
            // reports as FeatureCount.
            _featureCount = returnFeatures.Count;

            sw.Stop();
            // Stored for the callback and also reported by later full queries.
            _queryTime = sw.Elapsed.TotalMilliseconds;
            if (UpdateCoreDBQueryTime != null)
                UpdateCoreDBQueryTime(_tableName, _queryTime, _queryTimeAll);
            }
            finally
            {
                Monitor.Exit(_locker);
            }

            return returnFeatures;
        }

        public Rectangle GetRectangle(RectangleShape rectangle)
        {
            // Null stays null. Otherwise the lower-left and upper-right corners are copied into
            // the shared Rectangle type.
            if (rectangle == null)
                return null;

            var p1 = new Point2D(rectangle.LowerLeftPoint.X, rectangle.LowerLeftPoint.Y);
            var p2 = new Point2D(rectangle.UpperRightPoint.X, rectangle.UpperRightPoint.Y);
            return new Rectangle(p1, p2);
        }

        /// <summary>
        /// 辞書または矩形内のデータから<see cref="Feature"/>のリストを取得
        /// </summary>
        /// <param name="returnFeatures">Featureのリスト</param>
        /// <param name="rectangle">範囲の矩形</param>
        private void _QueryFeaturesInBoundingBoxFromDictionaryOrUpdateFromDB(Collection<Feature> returnFeatures, RectangleShape rectangle)
        {
            // Reset so the flag describes only this query's rows.
            ExcludeSelectionDrawing = false;
            object reader = null;
            try
            {
                var rect = GetRectangle(rectangle);
                var wkbColumnName = DataSource.GetWKBColumnName();
                // The data source supplies the spatial filter for the table and rectangle, and
                // Active = 1 is appended to it.
                string s = DataSource.GetWhereSqlForFeaturesIntersectingBoundingBox(_tableName, rect);
                string sql = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "SELECT {0}, {1} FROM {2} WHERE {3} AND Active = 1",
                    wkbColumnName, _idColumnName, _tableName, s);

                reader = DataSource.ExecuteSqlReaderEx(DbConnection, sql, null);
                while (DataSource.ReadEx(reader))
                {
                    var id = DataSource.GetStringEx(reader,_idColumnName);
                    // The exclusion set is checked before the selection. An ID in both is skipped
                    // without setting ExcludeSelectionDrawing.
                    if (_featuresToExcludeFromDrawing != null && _featuresToExcludeFromDrawing.Contains(id))
                        continue;

                    //If the ID is in the list of selected before sketching,hide it in the map to avoid the double drawing.
                    if (MapToolSelectorBase.SelectionMuids.ContainsKey(_tableName) && MapToolSelectorBase.SelectionMuids[_tableName].Contains(id))
                    {
                        // Skipped selected IDs are not added to the cache by this query.
                        ExcludeSelectionDrawing = true;
                        continue;
                    }
                    // Cached features are reused. Geometry is read only for IDs not yet cached,
                    // and these are then cached.
                    if (_dictDispFeatures.ContainsKey(id))
                    {
                        Feature returnFeature = _dictDispFeatures[id];
                        returnFeatures.Add(returnFeature);
                    }
                    else
                    {
                        GeometryContainer theContainer = GetGeometryContainerFromDataSource(reader, id);
                        if (theContainer != null)
                        {
                            Feature returnFeature = CreateFeature(theContainer);
                            returnFeatures.Add(returnFeature);
                            _dictDispFeatures.Add(id, returnFeature);
                        }
                    }
                }
            }
            finally
            {
                DataSource.CloseSqlReaderEx(reader);
            }
        }

        /// <summary>
        /// データから<see cref="Feature"/>のリストを作成
        /// </summary>
        /// <param name="returnFeatures">Featureのリスト</param>
        /// <param name="rectangle">有効範囲の矩形</param>
        private void _CreateFeaturesInBoundingBoxFromDB(Collection<Feature> returnFeatures, RectangleShape rectangle)
        {
            // Same filtering as the cached path, but geometry is read for every row that passes.
            ExcludeSelectionDrawing = false;
            object reader = null;

            try
            {
                var rect = GetRectangle(rectangle);
                string wkbColumnName = DataSource.GetWKBColumnName();
                string s = DataSource.GetWhereSqlForFeaturesIntersectingBoundingBox(_tableName, rect);
                string sql = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "SELECT {0}, {1} FROM {2} WHERE {3} AND Active = 1",
                    wkbColumnName, _idColumnName, _tableName, s);

                reader = DataSource.ExecuteSqlReaderEx(DbConnection, sql, null);
                while (DataSource.ReadEx(reader))
                {
                    var theMuid = DataSource.GetStringEx(reader,_idColumnName);
                    // Excluded IDs are skipped before any geometry is read, so they are not cached
                    // here.
                    if (_featuresToExcludeFromDrawing != null && _featuresToExcludeFromDrawing.Contains(theMuid))
                        continue;

                    //If the theMuid is in the list of selected before sketching,hide it in the map to avoid the double drawing.
                    if (MapToolSelectorBase.SelectionMuids.ContainsKey(_tableName) && MapToolSelectorBase.SelectionMuids[_tableName].Contains(theMuid))
                    {
                        // Marks that a selected feature was left out so it is not drawn twice.
                        ExcludeSelectionDrawing = true;
                        continue;
                    }
                    GeometryContainer theContainer = GetGeometryContainerFromDataSource(reader, theMuid);
                    if (theContainer != null)
                    {
                        Feature returnFeature = CreateFeature(theContainer);
                        returnFeatures.Add(returnFeature);
                        // Add throws if this ID is already cached, for example by a single lookup
                        // or a committed addition.
                        _dictDispFeatures.Add(theContainer.Name, returnFeature);
                    }
                }
            }
            finally
            {
                DataSource.CloseSqlReaderEx(reader);
            }
        }

        /// <summary>
        /// データから<see cref="Feature"/>を作成
        /// </summary>
        /// <param name="geometryContainer">位置のコンテナ</param>
        /// <returns>地物</returns>
        private Feature CreateFeature(GeometryContainer geometryContainer)
        {
            // Tag carries the table name, and the container's name becomes the feature ID.
            var returnFeature = new Feature(geometryContainer.WKB, geometryContainer.Name) { Tag = _tableName };

            // ColumnNames and ColumnValues are read as parallel lists by index, and the WKB column
            // is skipped.
            if (geometryContainer.ColumnNames != null)
            {
                for (int i = 0; i < geometryContainer.ColumnNames.Count; i++)
                {
                    if (!IsReservedColumnName(geometryContainer.ColumnNames[i]))
                    {
                        returnFeature.ColumnValues.Add(geometryContainer.ColumnNames[i], geometryContainer.ColumnValues[i]);
                    }
                }
            }

            return returnFeature;
        }

        /// <summary>
        /// 地物のカラムに関する情報を取得する
        /// </summary>
        /// <returns>地物のカラム・スキーマ</returns>
        protected override Collection<FeatureSourceColumn> GetColumnsCore()
        {
            // Column information comes from the base class, not from the database.
            return base.GetColumnsCore();
        }

        /// <summary>
        /// 地物（データベースのレコード）の総数を取得
        /// </summary>
        /// <returns>整数</returns>
        protected override int GetCountCore()
        {
            // Without a data source the base count is used. Otherwise the data source counts the
            // table's rows and the result is cast to int.
            return DataSource == null
                ? base.GetCountCore()
                : (int)DataSource.GetNumberOfRowsEx(DbConnection, _tableName, null);
        }

        /// <summary>
        /// <see cref="FeatureSource"/>クラスにトランザクションを適用する。
        /// </summary>
        /// <param name="transactions">トランザクション</param>
        /// <returns><see cref="TransactionResult"/>クラス</returns>
        protected override TransactionResult CommitTransactionCore(TransactionBuffer transactions)
        {
            var result = new TransactionResult();
            // Applied in the order add, delete, edit. An ID both added and deleted in one commit
            // ends up removed, and an edit to a deleted ID is ignored. The returned result is left
            // as created.
            ProcessAddBuffer(transactions.AddBuffer, result);
            ProcessDeleteBuffer(transactions.DeleteBuffer, result);
            ProcessEditBuffer(transactions.EditBuffer, result);

            return result;
        }

        /// <summary>
        /// 辞書の更新（新規用）
        /// </summary>
        private void ProcessAddBuffer(Dictionary<string, Feature> addBuffer, TransactionResult result)
        {
            foreach (Feature feature in addBuffer.Values)
            {
                // An ID that is already cached keeps its cached feature, and the added one is
                // dropped.
                if (!_dictDispFeatures.ContainsKey(feature.Id))
                {
                    _dictDispFeatures.Add(feature.Id,feature);
                }
            }
        }

        /// <summary>
        /// 辞書の更新（消去用）
        /// </summary>
        private void ProcessDeleteBuffer(Collection<string> deleteBuffer, TransactionResult transactionResult)
        {
            foreach (var muid in deleteBuffer)
            {
                // Deleting an uncached ID is a no-op.
                if(_dictDispFeatures.ContainsKey(muid))
                {
                    _dictDispFeatures.Remove(muid);
                }
            }
        }

        /// <summary>
        /// 辞書の更新（編集用）
        /// </summary>
        private void ProcessEditBuffer(Dictionary<string, Feature> editBuffer, TransactionResult transactionResult)
        {
            foreach (Feature feature in editBuffer.Values)
            {
                // Edits replace only features already cached. An edit to an uncached ID is
                // ignored, and that feature is read from the database when it is first queried.
                if (_dictDispFeatures.ContainsKey(feature.Id))
                {
                    _dictDispFeatures.Remove(feature.Id);
                    _dictDispFeatures.Add(feature.Id,feature);
                }
            }
        }

        protected override RectangleShape GetBoundingBoxCore()
        {
            // The freshly computed extent is always returned.
            var extend = base.GetBoundingBoxCore();
            if (_wholeExtent == null)
            {
                // Only the first extent is kept in _wholeExtent, until ResetDbSource clears it.
                _wholeExtent = extend;
            }

            return extend;
        }

        /// <summary>
        /// データベースのソースをリセットする
        /// </summary>
        internal void ResetDbSource()
        {
            // After this, the next full or bounding-box query reads every geometry again. Table
            // name, ID column, exclusion set and callback are kept.
            _dictDispFeatures.Clear();
            _isFirstTime = true;
            _featureCount = 0;
            _wholeExtent = null;
        }
    }
}
