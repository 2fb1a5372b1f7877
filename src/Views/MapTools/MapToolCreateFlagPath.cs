/*
 * Lets the user place numbered flags on network nodes, then finds and draws the shortest path
 * through them. Flags sit in an in-memory layer keyed by node id, and their order there sets both
 * their numbers and the node order sent to the data source's shortest-path query. Path edges are
 * fetched from the database layers into a second in-memory layer, and both layers are added to the
 * highlight overlay in Initialize. A context menu switches between create, reorder and remove
 * modes, which MapHool_MouseClick dispatches on. A double-click recomputes and draws the path, and
 * each recomputation is reported to the callback passed to StartFlagsPathTool.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Forms;
using LANNOLOR.Welrilio.MapView.Properties;
using LANNOLOR.Welrilio.MapView.Views.MapTools.BasisTools;
using LANNOLOR.Welrilio.Tools.Interface;
using LANNOLOR.Tracing;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapToolCreateFlagPath : MapToolDbLayerInteractiveBase
    {
        #region Constructors

        public MapToolCreateFlagPath()
        {
            #region Flag style
            // The flag bitmap resource is re-encoded as PNG into a memory stream so the point
            // style can use it as the flag icon.
            var ms = new MemoryStream();
            Resources.map_flag.Save(ms, ImageFormat.Png);
            var iconStyle = new PointStyle(new GeoImage(ms));
            _flagLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = iconStyle;
            // Labels each flag with its FlagNumber column value, placed above the icon; duplicate
            // and overlapping labels are allowed so every flag keeps its number visible even when
            // flags sit close together.
            _flagLayer.ZoomLevelSet.ZoomLevel01.DefaultTextStyle = new TextStyle(IdFlagNumber, new GeoFont(), new GeoSolidBrush(GeoColor.StandardColors.Blue))
            {
                YOffsetInPixel = 7,
                FittingLineInScreen = true,
                DuplicateRule = LabelDuplicateRule.UnlimitedDuplicateLabels,
                OverlappingRule = LabelOverlappingRule.AllowOverlapping,
                PointPlacement = PointPlacement.UpperCenter,
                GridSize = 10,
            };

            // Declares the FlagNumber column on the layer, opening it only for this change, so the
            // label style can read that column from each flag.
            _flagLayer.Open();
            _flagLayer.Columns.Add(new FeatureSourceColumn(IdFlagNumber));
            _flagLayer.Close();
            // Styles defined on level 01 are applied through every zoom level up to 20.
            _flagLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            #endregion

            #region Path Line style
            _pathLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle = LineStyles.CreateSimpleLineStyle(GeoColor.StandardColors.GreenYellow, 3, true);
            _pathLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;

            _pathLayer.Open();
            _pathLayer.Columns.Add(new FeatureSourceColumn(IdFlagNumber));
            _pathLayer.Close();

            #endregion

            #region Context Menu
            _flagContextMenu = new ContextMenuStrip();
            // _currentOption starts on the checked Create item, matching the initial CreateFlag
            // mode; OnToolModeChanged unchecks whatever _currentOption holds, so it must be set
            // here.
            _flagContextMenu.Items.Add(_currentOption = new ToolStripMenuItem(Resources.PathCreateFlag, null, OnToolModeChanged, "Create") { Checked = true });
            _flagContextMenu.Items.Add(new ToolStripMenuItem(Resources.PathReOrderFlag, null, OnToolModeChanged, "Reorder"));
            _flagContextMenu.Items.Add(new ToolStripMenuItem(Resources.PathRemoveFlag, null, OnToolModeChanged, "Remove"));
            // Clear and the two file items have their own handlers; only the three mode items go
            // through OnToolModeChanged, which maps their names to modes.
            _flagContextMenu.Items.Add(new ToolStripMenuItem(Resources.PathClear, null, OnClearFlagPath, "Clear"));
            _flagContextMenu.Items.Add(new ToolStripSeparator());
            _flagContextMenu.Items.Add(new ToolStripMenuItem(Resources.PathWriteFile, null, OnSaveFlags, "SaveToFile"));
            _flagContextMenu.Items.Add(new ToolStripMenuItem(Resources.PathLoadFile, null, OnLoadFlags, "OpenFromFile"));

            _flagContextMenu.Opening += _flagContextMenu_Opening;

            #endregion
        }
        #endregion

        #region Properties
        public override MapToolType ToolType
        {
            get { return MapToolType.CreateFlagPath; }
        }
        #endregion

        #region Private fields
        private enum ToolModeOption
        {
            CreateFlag,
            ReorderFlag,
            RemoveFlag
        }

        /// <summary>
        /// Flags in placement order, each keyed by its node id; position in this collection is the
        /// flag's number minus one and its place in the path query.
        /// </summary>
        private readonly InMemoryFeatureLayer _flagLayer = new InMemoryFeatureLayer();
        private readonly InMemoryFeatureLayer _pathLayer = new InMemoryFeatureLayer();
        private LayerOverlay _highlightOverlay;
        private const string IdFlagNumber = "FlagNumber";
        /// <summary>
        /// Last shortest-path result; GetPath reuses it unless it is null or empty.
        /// </summary>
        private List<EdgeInShortestPath> _path;
        private readonly ContextMenuStrip _flagContextMenu;
        /// <summary>
        /// Set by StartFlagsPathTool and cleared by EndFlagsPathTool and OnDisabled; called with
        /// the node ids and edges each time the path is recomputed.
        /// </summary>
        private Action<List<string>, List<EdgeInShortestPath>> _pathCreated;
        private ToolModeOption _currentMode = ToolModeOption.CreateFlag;

        private ToolStripMenuItem _lastOption;
        private ToolStripMenuItem _currentOption;
        #endregion

        #region Methods

        public override void Initialize()
        {
            base.Initialize();
            // Set table and layer
            MuTable = MapPresenter.DataTables.GetCSTable("msm_Node");
            TargetDbLayer = MapPresenter.CsMapManager.GetDbTargetLayer("msm_Node");

            // Without an overlay of this name the flag and path layers are never shown, and the
            // clear routines skip their work because they test _highlightOverlay.
            _highlightOverlay = MapCtrl.Overlays["HighLightOverlay"] as LayerOverlay;
            if (_highlightOverlay != null)
            {
                _highlightOverlay.Layers.Add("FlagLayer", _flagLayer);
                _highlightOverlay.Layers.Add("PathLayer", _pathLayer);
            }
        }

        internal void StartFlagsPathTool(Action<List<string>, List<EdgeInShortestPath>> pathCreated)
        {
            _pathCreated = pathCreated;
            OnActivated();
        }

        internal void EndFlagsPathTool()
        {
            _pathCreated = null;
            OnDisabled();
        }

        internal void AddFlag(string nodeMuid, bool refresh = true)
        {
            if (TargetDbLayer == null || _flagLayer == null)
            {
                return;
            }

            // A null id falls back to the node currently under the pointer.
            if (nodeMuid == null)
            {
                nodeMuid = SnappingMuid;
            }
            var node = TargetDbLayer.GetFeature(nodeMuid);
            // Duplicates are ignored, though the map is still refreshed. Example: with flags A and
            // B placed, adding C numbers it "3", while adding A again changes nothing.
            if (node != null && !_flagLayer.InternalFeatures.Contains(node.Id))
            {
                var number = _flagLayer.InternalFeatures.Count + 1;
                // The flag copies the node's shape, id and Tag and gets only the FlagNumber
                // column, so lookups by node id hit the flag directly.
                Feature newNode = new Feature(node.GetShape(), new Dictionary<string, string> { { IdFlagNumber, number.ToString(CultureInfo.InvariantCulture) } }) { Id = node.Id, Tag = node.Tag };
                _flagLayer.InternalFeatures.Add(newNode.Id, newNode);
            }

            if (refresh)
            {
                MapCtrl.Refresh(_highlightOverlay);
            }

        }

        /// <summary>
        /// Only features whose Tag equals the table name are returned; AddFlag tags each flag with
        /// the table of its node.
        /// </summary>
        internal List<string> GetFlagMuids(string table = "msm_Node")
        {
            var list = new List<string>();
            // With no map control there can be no flags to report.
            if (MapCtrl == null)
            {
                return list;
            }

            if (_flagLayer != null)
            {
                foreach (var feature in _flagLayer.InternalFeatures)
                {
                    if (table == feature.Tag as string)
                        list.Add(feature.Id);
                }
            }
            return list;
        }

        /// <summary>
        /// Recomputes only when nothing is cached; RecalculatePath leaves _path untouched when
        /// there are no node flags, so this can return null.
        /// </summary>
        internal List<EdgeInShortestPath> GetPath()
        {
            if (_path == null || !_path.Any())
            {
                RecalculatePath();
            }
            return _path;
        }

        /// <summary>
        /// Always recomputes, then rebuilds the path layer from scratch by fetching each edge from
        /// the database layer named by its TableName; edges whose feature is not found are left
        /// out.
        /// </summary>
        internal void UpdateMapPath()
        {
            RecalculatePath();

            _pathLayer.InternalFeatures.Clear();
            if (_path != null)
            {
                foreach (var edgeInShortestPath in _path)
                {
                    var feature = MapToolBase.GetDbTargetLayer(edgeInShortestPath.TableName).GetFeature(edgeInShortestPath.EdgeMUID);
                    if (feature != null)
                    {
                        _pathLayer.InternalFeatures.Add(feature);
                    }
                }
            }

            MapCtrl.Refresh(_highlightOverlay);
        }

        internal void UpdateMapPath(string newId, string oldId)
        {
            // A flag is keyed by its id, so it is put back at its place under the new key.
            foreach (var feature in _flagLayer.InternalFeatures.Where(n => n.Id == oldId).ToList())
            {
                int index = _flagLayer.InternalFeatures.IndexOf(feature);
                _flagLayer.InternalFeatures.RemoveAt(index);
                feature.Id = newId;
                _flagLayer.InternalFeatures.Insert(index, newId, feature);
            }

            // Path features are relabelled in place; neither layer is refreshed here.
            foreach (var feature in _pathLayer.InternalFeatures.Where(n => n.Id == oldId))
            {
                feature.Id = newId;
            }
        }
        #endregion

        #region MenuItem events

        internal void OnClearFlagPath(object sender, EventArgs e)
        {
            if (_highlightOverlay != null)
            {
                _flagLayer.InternalFeatures.Clear();
                _pathLayer.InternalFeatures.Clear();
                MapCtrl.Refresh(_highlightOverlay);
            }
        }

        #endregion

        #region Interactive override methods

        /// <summary>
        /// Nothing is hooked when the base refuses activation; each handler is removed before being
        /// added so repeated activation never registers it twice.
        /// </summary>
        protected override bool OnActivated()
        {
            if (!base.OnActivated())
            {
                return false;
            }

            MapCtrl.MouseDoubleClick -= MapHook_MouseDoubleClick;
            MapCtrl.MouseDoubleClick += MapHook_MouseDoubleClick;

            MapCtrl.MouseClick -= MapHool_MouseClick;
            MapCtrl.MouseClick += MapHool_MouseClick;

            MapCtrl.Cursor = Cursors.Default;

            MapPresenter.View.SetToolContextMenu(_flagContextMenu);
            return true;
        }

        /// <summary>
        /// Deactivation discards every flag and the drawn path, so nothing carries over to the next
        /// activation.
        /// </summary>
        protected override void OnDisabled()
        {
            base.OnDisabled();
            _pathCreated = null;
            if (_highlightOverlay != null)
            {
                _flagLayer.InternalFeatures.Clear();
                _pathLayer.InternalFeatures.Clear();
                MapCtrl.Refresh(_highlightOverlay);
            }
            MapCtrl.MouseDoubleClick -= MapHook_MouseDoubleClick;
            MapCtrl.MouseClick -= MapHool_MouseClick;
            MapCtrl.Cursor = Cursors.Default;
        }

        protected override void SetToolCursor(bool hand)
        {
            MapCtrl.Cursor = hand ? Cursors.Hand : Cursors.Default;
        }

        /// <summary>
        /// In create mode snapping is left to the base handler; in reorder and remove modes only
        /// existing flags can be picked.
        /// </summary>
        protected override void MapHook_MouseMove(object sender, MouseEventArgs e)
        {
            if (_currentMode == ToolModeOption.CreateFlag)
            {
                base.MapHook_MouseMove(sender, e);
            }
            else
            {
                // Cleared first so a miss leaves no id from an earlier move.
                SnappingMuid = null;
                var worldPt = ExtentHelper.ToWorldCoordinate(MapCtrl.CurrentExtent, e.X, e.Y, MapCtrl.Width, MapCtrl.Height);

                _flagLayer.Open();
                // Finds the single flag nearest the pointer within the tolerance
                // MapUtils.SelectionDistance gives for 6f; the layer is opened only for this
                // query.
                var list = _flagLayer.FeatureSource.GetFeaturesNearestTo(worldPt, MapCtrl.MapUnit, 1, new List<string>(), MapUtility.MapUtils.SelectionDistance(MapCtrl, 6f), DistanceUnit.Meter);
                _flagLayer.Close();
                if (list.Count == 1)
                {
                    SnappingMuid = list[0].Id;
                }

                // The hand cursor shows that a click will act on a flag.
                SetToolCursor(!string.IsNullOrEmpty(SnappingMuid));
            }
        }

        /// <summary>
        /// This tool writes nothing to the database, so no command is produced.
        /// </summary>
        protected override IDBCommand UpdateDataBase(object shape)
        {
            return null;
        }

        protected override void SetupTarget(string layerName)
        {

        }
        #endregion

        #region help methods

        /// <summary>
        /// Behaves like a radio group: the previously checked item is unchecked and the clicked one
        /// checked; an item with any other name leaves the mode unchanged.
        /// </summary>
        private void OnToolModeChanged(object sender, EventArgs e)
        {
            var toolMenuItem = sender as ToolStripMenuItem;
            if (toolMenuItem == null)
                return;

            _lastOption = _currentOption;
            _lastOption.CheckState = CheckState.Unchecked;

            _currentOption = toolMenuItem;
            _currentOption.CheckState = CheckState.Checked;

            switch (_currentOption.Name)
            {
                case "Create":
                    _currentMode = ToolModeOption.CreateFlag;
                    break;
                case "Reorder":
                    _currentMode = ToolModeOption.ReorderFlag;
                    break;
                case "Remove":
                    _currentMode = ToolModeOption.RemoveFlag;
                    break;
            }
        }

        private void MapHool_MouseClick(object sender, MouseEventArgs e)
        {
            // Clicks act only on a snapped node or flag.
            if (string.IsNullOrEmpty(SnappingMuid))
            {
                return;
            }
            if (TargetDbLayer != null && _flagLayer != null)
            {
                switch (_currentMode)
                {
                    case ToolModeOption.CreateFlag:
                        AddFlag(SnappingMuid);
                        break;
                    case ToolModeOption.ReorderFlag:
                        {
                            var featureExist = _flagLayer.InternalFeatures[SnappingMuid];
                            // The dialog receives the current flag ids in order plus the clicked
                            // one, and its Muids list is read back as the new order.
                            var form = new FlagOrderForm
                            {
                                Muids = _flagLayer.InternalFeatures.Select(l => l.Id).ToList(),
                                CurrentMuid = SnappingMuid
                            };
                            form.ShowDialog();

                            // The layer is rebuilt by re-adding flags in the dialog's order so
                            // each gets its new position; for example, [C, A, B] makes C 1, A 2
                            // and B 3.
                            _flagLayer.InternalFeatures.Clear();
                            foreach (var id in form.Muids)
                            {
                                SnappingMuid = id;
                                AddFlag(id);
                            }
                            UpdateFlagNumber();
                            break;
                        }
                    case ToolModeOption.RemoveFlag:
                        // Removing leaves a gap, e.g. flags 1, 2, 3 become 1, 3 after removing the
                        // second, until UpdateFlagNumber renumbers them 1, 2.
                        _flagLayer.InternalFeatures.Remove(SnappingMuid);
                        UpdateFlagNumber();
                        break;
                }
            }
        }

        /// <summary>
        /// Rewrites each flag's number from its 1-based position in the layer.
        /// </summary>
        private void UpdateFlagNumber(bool refresh = true)
        {
            for (int i = 0; i < _flagLayer.InternalFeatures.Count; i++)
            {
                var node = _flagLayer.InternalFeatures[i];
                node.ColumnValues[IdFlagNumber] = (i + 1).ToString(CultureInfo.InvariantCulture);
            }

            if (refresh)
            {
                MapCtrl.Refresh(_highlightOverlay);
            }
        }

        /// <summary>
        /// Only msm_Node flags take part; with none, neither _path nor the callback is touched.
        /// </summary>
        private void RecalculatePath()
        {
            var nodeMuids = GetFlagMuids("msm_Node");
            if (nodeMuids == null || nodeMuids.Count == 0)
            {
                return;
            }

            // The node ids go in layer order, so reordering flags changes the query.
            _path = MuTable.DataTables.DataSource.GetShortestPath(nodeMuids);

            if (_pathCreated != null)
            {
                _pathCreated(nodeMuids, _path);
            }
        }

        /// <summary>
        /// Double-click is what computes and draws the path; placing flags alone does not.
        /// </summary>
        private void MapHook_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            UpdateMapPath();
        }

        private void OnSaveFlags(object sender, EventArgs e)
        {
            // Saves only the msm_Node flag ids.
            MapToolFlagPathPfsHelper.WriteFlagsToFile(GetFlagMuids(), null);
        }

        private void OnLoadFlags(object sender, EventArgs e)
        {
            var nodeMuids = MapToolFlagPathPfsHelper.LoadFlagsFromFile(null);
            // A null result from the loader leaves the current flags and path as they are.
            if (nodeMuids != null && TargetDbLayer != null && _flagLayer != null)
            {
                _flagLayer.InternalFeatures.Clear();
                _pathLayer.InternalFeatures.Clear();

                //reset the DbView to get an update to date node layer
                TargetDbLayer.ResetDBSource();
                // Loaded flags are numbered in file order; the path is not recomputed until the
                // next double-click.
                foreach (var nodeMuid in nodeMuids)
                {
                    SnappingMuid = nodeMuid;
                    AddFlag(nodeMuid);
                }
            }
        }

        private void _flagContextMenu_Opening(object sender, CancelEventArgs e)
        {
            // Saving is offered only when at least one msm_Node flag exists.
            _flagContextMenu.Items["SaveToFile"].Enabled = GetFlagMuids().Any();
        }
        #endregion
    }
}
