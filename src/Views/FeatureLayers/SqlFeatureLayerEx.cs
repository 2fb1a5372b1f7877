/*
 * Wraps a SQL-backed feature source in a map layer so the map can draw a table's rows and look
 * them up by ID. The constructor creates the source, and most properties forward to it. Table
 * name, ID column, exclusion set, query-time callback and feature lookups therefore all act on
 * that one source. The four style setters each rebuild the custom style list of the first zoom
 * level, with one main style first and the text style after it. Presenter must be set before a
 * text, class-break or value style is assigned, because those setters read its log service.
 */
namespace LANNOLOR.Welrilio.MapView.Views.FeatureLayers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using LANNOLOR.Welrilio.DataModule.Interface.Services;
    using LANNOLOR.Welrilio.MapView.Views.MapTools;
    using SharedComponents;
    using ThinkGeo.MapSuite.Core;
    using ThinkGeo.MapSuite.DesktopEdition;

    /// <summary>
    /// MapSuiteが提供するFeatureLayerを継承させてEX版とする。
    /// </summary>
    public class SqlFeatureLayerEx : FeatureLayer
    {
        #region private fields

        /// <summary>
        /// 新しく作成したSqlFeatureSourceを参照する
        /// </summary>
        private readonly SqlFeatureSourceEx _sqlFeatureSource;

        /// <summary>
        /// Linkbased用のイメージ
        /// </summary>
        private readonly Image _linkbasedImage;

        /// <summary>
        /// スタイル
        /// </summary>
        private Style _style;

        /// <summary>
        /// テキストスタイル
        /// </summary>
        private TextStyle _textStyle;

        /// <summary>
        /// 値区分スタイル
        /// </summary>
        private ClassBreakStyle _classBreakStyle;

        /// <summary>
        /// 値スタイル
        /// </summary>
        private ValueStyle _valueStyle;

        /// <summary>
        /// プレゼンタの参照
        /// </summary>
        private MapViewPresenter _presenter;

        /// <summary>
        /// マップの参照
        /// </summary>
        private WinformsMap _mapHook;

        #endregion

        /// <summary>
        /// 単位テーブル
        /// </summary>
        public IMUTable MuTable { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SqlFeatureLayerEx()
            : this(string.Empty,string.Empty)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="tableName">SQLServerのテーブル名</param>
        /// <param name="idColumnName">theMUIDのカラムの名前</param>
        /// <param name="image">リンクベースのイメージ</param>
        public SqlFeatureLayerEx(string tableName, string idColumnName, Image image = null)
        {
            // The source is created before TableName and IdColumnName are assigned, because both
            // properties write straight through to it.
            _sqlFeatureSource = new SqlFeatureSourceEx();
            FeatureSource = _sqlFeatureSource;
            TableName = tableName;
            IdColumnName = idColumnName;
            _linkbasedImage = image;
        }

        /// <summary>
        /// UpdateCoreDBQueryTimeのSet
        /// </summary>
        public Action<string, double, double> UpdateCoreDBQueryTime
        {
            // The source calls this after every bounding-box and full query with the table name,
            // the last bounding-box query time and the last full-query time, both in milliseconds.
            set { _sqlFeatureSource.UpdateCoreDBQueryTime = value; }
        }

        /// <summary>
        /// 読み込んだ地物数
        /// </summary>
        public int FeatureCount
        {
            get
            {
                // Holds the number of features returned by the most recent bounding-box query
                // after exclusions, not the table's row count. It is zero after ResetDBSource.
                return _sqlFeatureSource.FeatureCount;
            }
        }
        
        /// <summary>
        /// Image用のイメージ
        /// </summary>
        internal Image LinkbasedImage
        {
            get { return _linkbasedImage; }
        }

        /// <summary>
        /// FeatureSourceによって決められた地物カラムの取得
        /// </summary>
        public Collection<FeatureSourceColumn> Columns
        {
            // Each read asks the source again, and the style setters below clear and refill
            // whatever collection this returns.
            get { return _sqlFeatureSource.GetColumns(); }
        }

        /// <summary>
        /// スタイルのプロパティを取得/設定
        /// </summary>
        internal Style Style
        {
            get
            {
                return _style;
            }
            set
            {
                // Only one main style is drawn, chosen as class-break first, then value, then this
                // plain style. Example: while a value style is set, assigning Style stores it, but
                // the value style stays the one drawn until ValueStyle is set to null.
                _style = value;
                Style style = _classBreakStyle ?? (_valueStyle ?? _style);
                // Clearing before adding keeps the list at no more than two entries, main style
                // then text style, however often the setters run.
                ZoomLevelSet.ZoomLevel01.CustomStyles.Clear();
                if (style != null)
                    ZoomLevelSet.ZoomLevel01.CustomStyles.Add(style);
                if (_textStyle != null)
                    ZoomLevelSet.ZoomLevel01.CustomStyles.Add(_textStyle);
            }
        }

        /// <summary>
        /// テキストスタイルのプロパティを取得/設定
        /// </summary>
        internal TextStyle TextStyle
        {
            get
            {
                return _textStyle;
            }
            set
            {
                _textStyle = value;
                // Aml text styles get the presenter's log service and the unit table, so
                // _presenter must be non-null here or the setter throws.
                if (_textStyle is AmlTextStyle)
                {
                    ((AmlTextStyle) _textStyle).LogService = _presenter.LogService;
                    ((AmlTextStyle)_textStyle).MsmTable = MuTable;
                }
                
                // Same priority as the Style setter: class-break, then value, then plain style.
                Style style = _classBreakStyle ?? (_valueStyle ?? _style);

                // The column list is rebuilt between Open and Close so the source returns only the
                // columns the current class-break, value and text styles read.
                Open();
                Columns.Clear();

                // Unlike the class-break and value setters, this rebuild lists both the
                // class-break and value columns when both styles are set, followed by the text
                // column.
                if (_classBreakStyle != null)
                {
                    Columns.Add(new FeatureSourceColumn(_classBreakStyle.ColumnName));
                }

                if (_valueStyle != null)
                {
                    Columns.Add(new FeatureSourceColumn(_valueStyle.ColumnName));
                }

                if (_textStyle != null)
                {
                    Columns.Add(new FeatureSourceColumn(_textStyle.TextColumnName));
                }

                Close();

                ZoomLevelSet.ZoomLevel01.CustomStyles.Clear();
                if (style != null)
                    ZoomLevelSet.ZoomLevel01.CustomStyles.Add(style);
                if (_textStyle != null)
                    ZoomLevelSet.ZoomLevel01.CustomStyles.Add(_textStyle);
            }
        }

        
        /// <summary>
        /// 階層スタイルのプロパティを取得/設定
        /// </summary> 
        internal ClassBreakStyle ClassBreakStyle
        {
            get
            {
                return _classBreakStyle;
            }
            set
            {
                _classBreakStyle = value;
                // Assigning null falls back to the value style, then the plain style, as the main
                // style.
                Style style = value ?? (_valueStyle ?? _style);
                // Columns are rebuilt only when a class-break style is assigned. Setting it to
                // null leaves the previous column list in place.
                if (_classBreakStyle != null)
                {
                    // Aml class-break styles need the presenter's log service and the unit table,
                    // so Presenter must be set first.
                    AmlSymbClassBreakStyle symbClassBreakStyle = _classBreakStyle as AmlSymbClassBreakStyle;
                    if (symbClassBreakStyle != null)
                    {
                        symbClassBreakStyle.LogService = _presenter.LogService;
                        symbClassBreakStyle.MsmTable = MuTable;
                    }
                    
                    Open();
                    Columns.Clear();

                    if (_classBreakStyle != null)
                    {
                        Columns.Add(new FeatureSourceColumn(_classBreakStyle.ColumnName));
                    }

                    // The value-style column is not listed here. With both a class-break and a
                    // value style set, only the class-break and text columns remain.
                    if (_textStyle != null)
                    {
                        Columns.Add(new FeatureSourceColumn(_textStyle.TextColumnName));
                    }

                    Close();
                }

                ZoomLevelSet.ZoomLevel01.CustomStyles.Clear();
                if (style != null)
                    ZoomLevelSet.ZoomLevel01.CustomStyles.Add(style);
                if (_textStyle != null)
                    ZoomLevelSet.ZoomLevel01.CustomStyles.Add(_textStyle);
            }
        }

        /// <summary>
        /// _valueStyleのプロパティを取得/設定
        /// </summary>
        internal ValueStyle ValueStyle
        {
            get
            {
                return _valueStyle;
            }
            set
            {
                _valueStyle = value;
                // Value style wins over class-break here, the reverse of the other setters.
                // Between these two setters the last non-null assignment is drawn, but a later
                // Style or TextStyle assignment puts class-break first again.
                Style style = _valueStyle ?? (_classBreakStyle ?? _style);
                // As with class-break, the column list is rebuilt only for a non-null value style,
                // and the class-break column is left out.
                if (_valueStyle != null)
                {
                    var valueStyle = _valueStyle as AmlValueStyle;
                    if (valueStyle != null)
                    {
                        valueStyle.LogService = _presenter.LogService;
                        valueStyle.MsmTable = MuTable;
                    }
                    
                    Open();
                    Columns.Clear();

                    if (_valueStyle != null)
                    {
                        Columns.Add(new FeatureSourceColumn(_valueStyle.ColumnName));
                    }

                    if (_textStyle != null)
                    {
                        Columns.Add(new FeatureSourceColumn(_textStyle.TextColumnName));
                    }

                    Close();
                }

                ZoomLevelSet.ZoomLevel01.CustomStyles.Clear();
                if (style != null)
                    ZoomLevelSet.ZoomLevel01.CustomStyles.Add(style);
                if (_textStyle != null)
                    ZoomLevelSet.ZoomLevel01.CustomStyles.Add(_textStyle);
            }
        }

        /// <summary>
        /// 表示しない図形
        /// </summary>
        public HashSet<string> FeaturesToExcludeFromDrawing
        {
            // IDs listed here are skipped by bounding-box queries only. Null means nothing is
            // skipped.
            get { return _sqlFeatureSource.FeaturesToExcludeFromDrawing; }
            set { _sqlFeatureSource.FeaturesToExcludeFromDrawing = value; }
        }

        #region override properties

        /// <summary>
        ///この図形レイヤー図形はバウンディングボックスを持っているか
        /// </summary>
        public override bool HasBoundingBox
        {
            get
            {
                // Always reports a bounding box, regardless of what the table holds.
                return true;
            }
        }
        #endregion
        
        /// <summary>
        ///  選択中の地物を描画から除外したか
        /// </summary>
        public bool ExcludeSelectionDrawing
        {
            // True when the last bounding-box query left out at least one feature because it is
            // currently selected for this table.
            get { return _sqlFeatureSource.ExcludeSelectionDrawing; }
        }

        /// <summary>
        /// SQLデーターベースレイヤーのテーブル名
        /// </summary>
        public string TableName
        {
            get { return _sqlFeatureSource.TableName; }
            set { _sqlFeatureSource.TableName = value; }
        }

        /// <summary>
        /// TheMUIDの値の名の取得
        /// </summary>
        public string IdColumnName
        {
            get { return _sqlFeatureSource.IdColumnName; }
            set { _sqlFeatureSource.IdColumnName = value; }
        }

        /// <summary>
        /// プレゼンタの設定
        /// </summary>
        public MapViewPresenter Presenter
        {
            set
            {
                _presenter = value;
                // The source reads its data source and connection through the presenter, so this
                // must be set before any query runs.
                _sqlFeatureSource.MapPresenter = _presenter;
            }
        }
        
        /// <summary>
        /// MUIDから地物を取得
        /// </summary>
        public Feature GetFeature(string muid)
        {
            // Null or empty IDs return null without touching the source's cache or the database.
            if (string.IsNullOrEmpty(muid))
            {
                return null;
            }

            return _sqlFeatureSource.GetFeature(muid);
        }


 
        /// <summary>
        /// それから<see cref="Feature"/>のすべてを取得
        /// </summary>
        public Collection<Feature> GetAllFeatures()
        {
            if (!_sqlFeatureSource.IsOpen)
                _sqlFeatureSource.Open();

            // NoColumns requests geometry and ID only, with no attribute values.
            var res = _sqlFeatureSource.GetAllFeatures(ReturningColumnsType.NoColumns);
            // Close runs whether or not the source was already open before this call.
            _sqlFeatureSource.Close();
            return res;
        }

        /// <summary>
        /// データベースをリセットする。
        /// </summary>
        public void ResetDBSource()
        {
            // Clears the cache and first-load state so the next query reads every feature's
            // geometry from the database again.
            _sqlFeatureSource.ResetDbSource();
        }

        /// <summary>
        /// 地物のリストを取得する
        /// </summary>
        /// <param name="muids">MUIDのリスト</param>
        /// <returns>地物のリスト</returns>
        public IEnumerable<Feature> GetFeatures(IEnumerable<string> muids)
        {
            // A null list yields null rather than an empty result. Otherwise cached features come
            // first, then those fetched with a filter built from MuTable.
            if (muids == null)
                return null;
            return _sqlFeatureSource.GetFeatures(MuTable, muids);
        }
    }
}
