/*
 * Builds the map view's tool set and the ribbon controls that drive it, and keeps the two in step.
 * MapToolManager registers one tool object per MapToolType in a dictionary. The ribbon builders
 * create DevExpress bar items, add them to named UI extension sites of the presenter's work item,
 * and record each item that belongs to a tool type in a second dictionary of component sets.
 * Initialize then hands each registered tool the components recorded under its type, so the ribbon
 * items must exist first. ResetMapTools later rebinds tool events, reactivates the pan tool,
 * clears the selection and disables the options that no tool owns. Those tool-independent options
 * are switched on and off together by EnableToolsIndependentMenuItems, and their handlers write
 * straight to the presenter's managers or to static state on MapToolBase and MapToolSelectorBase.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools 
{ 
    using System; 
    using System.ComponentModel; 
    using System.Collections.Generic; 
    using System.Windows.Forms; 
    using Microsoft.Practices.CompositeUI; 
    using ThinkGeo.MapSuite.Core; 
    using LANNOLOR.Welrilio.MapView.Views.MapTools.WDTools; 
    using LANNOLOR.Welrilio.MapView.Views.Overlays;
    using LANNOLOR.Welrilio.MapView.Views.MapUtility;
    using LANNOLOR.Welrilio.MapView.Views.CustomizedStyles;
    using LANNOLOR.Welrilio.MapView.Views.CSMap;
    using ThinkGeo.MapSuite.DesktopEdition;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraBars;
    using DevExpress.XtraEditors;
    using LANNOLOR.Welrilio.MapView.Views.MapTools.BasisTools;
    
 
    /// <summary>
    /// Coordinates the tools and ribbon items of one map presenter. MapPresenter must be set before
    /// anything else: the ribbon builders reach extension sites through the cached work item, and
    /// Initialize reads the presenter's view.
    /// </summary>
    public class MapToolManager 
    { 
        #region UI member fields
        /// <summary>
        /// Only the MapPresenter setter fills this field, from the presenter's WorkItem. Every
        /// ribbon builder resolves its extension sites through it, so it is null until a presenter
        /// is assigned.
        /// </summary>
        private WorkItem _workItem; 
        private MapViewPresenter _mapPresenter;

        /// <summary>
        /// These bar items are kept in fields so that EnableToolsIndependentMenuItems can reach
        /// them. Each stays null until its ribbon builder runs, and that method dereferences every
        /// one of them without a check.
        /// </summary>
        private BarCheckItem _scaleBarCheckItem;
        private BarCheckItem _combassCheckItem;
        private BarCheckItem _legendCheckItem;
        private BarCheckItem _geoGridCheckItem;
        private BarEditItem _snapDistSpinItem;
        private BarEditItem _snapTolarenceTypeItem;
        private BarEditItem _selectionTypeItem;
        private BarCheckItem _enableSnappingItem;
        private BarCheckItem _showMeshItem;
        private BarCheckItem _showTopoDataItem;
        private BarCheckItem _showDefinitionItem; 
        #endregion

        /// <summary>
        /// Holds one tool per MapToolType, keyed by the type each tool reports through its ToolType
        /// property. Initialize clears and refills it, and Dictionary.Add throws ArgumentException
        /// if two tools report the same type.
        /// </summary>
        private readonly Dictionary<MapToolType, MapToolBase> _toolsCollection = 
            new Dictionary<MapToolType, MapToolBase>();

        /// <summary>
        /// Exposes the presenter that the tools and handlers work against.
        /// </summary>
        public MapViewPresenter MapPresenter
        {
            get { return _mapPresenter; }
            // Setting the presenter also caches its WorkItem. Assigning null throws
            // NullReferenceException here, because WorkItem is read from the new value at once.
            set { _mapPresenter = value; _workItem = _mapPresenter.WorkItem; }
        }

        /// <summary>
        /// Initialize sets this to the pan tool, and ResetMapToolsStatus activates it. It is null
        /// until Initialize has run.
        /// </summary>
        private MapToolBase _defaultTool;

        /// <summary>
        /// Maps each tool type to the ribbon components that drive it. Every key is present from
        /// construction with an empty set, because the ribbon builders index the dictionary
        /// directly and would throw KeyNotFoundException on an absent key. Types with a registered
        /// tool receive their components in AddingToolUIControls. The other types are treated as
        /// tool-independent by EnableToolsIndependentMenuItems. A HashSet ignores a component that
        /// is added twice.
        /// </summary>
        private readonly Dictionary<MapToolType, HashSet<Component>> toolUiItems =
            new Dictionary<MapToolType, HashSet<Component>>
            {
                {MapToolType.Pan, new HashSet<Component>()},
                {MapToolType.TrackZoomIn, new HashSet<Component>()},
                {MapToolType.ZoomOut, new HashSet<Component>()},
                {MapToolType.PreviousView, new HashSet<Component>()},
                {MapToolType.NextView, new HashSet<Component>()},
                {MapToolType.FullExtent, new HashSet<Component>()},
                {MapToolType.ZoomToSelection, new HashSet<Component>()},
                {MapToolType.PanToSelection, new HashSet<Component>()},
                {MapToolType.GoTo, new HashSet<Component>()},
                {MapToolType.Identify, new HashSet<Component>()},
                {MapToolType.Create, new HashSet<Component>()},
                {MapToolType.Delete, new HashSet<Component>()},
                {MapToolType.Edit, new HashSet<Component>()},
                {MapToolType.Spliter, new HashSet<Component>()},
                {MapToolType.AppendPolygon, new HashSet<Component>()},
                {MapToolType.ConnectLoadPoint, new HashSet<Component>()},
                {MapToolType.ConnectStation, new HashSet<Component>()},
                {MapToolType.ChangeElementType, new HashSet<Component>()},
                {MapToolType.OpenCloseElement, new HashSet<Component>()},
                {MapToolType.MoveSelection, new HashSet<Component>()},
                {MapToolType.DeleteSelection, new HashSet<Component>()},
                {MapToolType.FlipLinkSelection, new HashSet<Component>()},
                {MapToolType.UnionSelection, new HashSet<Component>()},
                {MapToolType.ConnectLoadPointsSelection, new HashSet<Component>()},
                {MapToolType.SelectorPoint, new HashSet<Component>()},
                {MapToolType.SelectorRectangle, new HashSet<Component>()},
                {MapToolType.SelectorPolygon, new HashSet<Component>()},
                {MapToolType.ClearSelection, new HashSet<Component>()},
                {MapToolType.SwitchSelection, new HashSet<Component>()},
                {MapToolType.SelectEndNodes, new HashSet<Component>()},
                {MapToolType.SelectEndLinks, new HashSet<Component>()},
                {MapToolType.SelectParallelPipes, new HashSet<Component>()},
                {MapToolType.SelectLoops, new HashSet<Component>()},
                {MapToolType.SelectConnectedCatchments, new HashSet<Component>()},
                {MapToolType.SelectConnectedLoadPoints, new HashSet<Component>()},
                {MapToolType.SelectConnectedNodes, new HashSet<Component>()},
                {MapToolType.SelectDisconnected, new HashSet<Component>()},
                {MapToolType.SelectAll, new HashSet<Component>()},
                {MapToolType.SelectionColor, new HashSet<Component>()},
                {MapToolType.SelectByAttribute, new HashSet<Component>()},
                {MapToolType.FeatureLayerToLookup, new HashSet<Component>()},
                {MapToolType.FeatureLookup, new HashSet<Component>()},
                {MapToolType.CreateFlagPath, new HashSet<Component>()},

                {MapToolType.PickupInvalidItem, new HashSet<Component>()},
                {MapToolType.SelectGridExtent, new HashSet<Component>()},
                {MapToolType.DefineGridExtent, new HashSet<Component>()},
                {MapToolType.EditGridExtent, new HashSet<Component>()},
                {MapToolType.SelectMeshDefItem, new HashSet<Component>()},
                {MapToolType.AddMeshDefItem, new HashSet<Component>()},
                {MapToolType.EditMeshDefItem, new HashSet<Component>()},
                {MapToolType.DeleteMeshDefItem, new HashSet<Component>()},
                {MapToolType.GenerateDomain, new HashSet<Component>()},
                {MapToolType.SelectDomainNode, new HashSet<Component>()},
                {MapToolType.Select2DBoundary, new HashSet<Component>()},
                {MapToolType.Add2DBoundary, new HashSet<Component>()},
                {MapToolType.Edit2DBoundary, new HashSet<Component>()},
                {MapToolType.Delete2DBoundary, new HashSet<Component>()},

                {MapToolType.DbTargetEditableLayer, new HashSet<Component>()},
                {MapToolType.DbTargetSelectionLayer, new HashSet<Component>()},
                {MapToolType.MeshDefItemType, new HashSet<Component>()},
                {MapToolType.Bnd2DDefType, new HashSet<Component>()},
                {MapToolType.CreateWD, new HashSet<Component>()},
                {MapToolType.EditWD, new HashSet<Component>()},
                {MapToolType.SpliterWD, new HashSet<Component>()},
                {MapToolType.MoveSelectionWD, new HashSet<Component>()},
                {MapToolType.ConnectDemAlloc, new HashSet<Component>()},

            }; 

        /// <summary>
        /// Returns the live dictionary, not a copy. Components added through it are seen by
        /// AddingToolUIControls and EnableToolsIndependentMenuItems.
        /// </summary>
        public Dictionary<MapToolType, HashSet<Component>> ToolUIItems
        {
            get { return toolUiItems; }
        }

        #region Ctor
        /// <summary>
        /// Does no setup. The manager can only be used after MapPresenter is set, the ribbon items
        /// are created and Initialize has run.
        /// </summary>
        public MapToolManager() 
        {
        } 
        #endregion
 
        /// <summary>
        /// Rebuilds the tool registry from scratch. Static tool state gets the presenter and map
        /// control before any tool is created. After all tools are registered, the tools that act
        /// on the current selection are subscribed to the static selection-changed event, and every
        /// tool is initialized. Finally, each tool receives the ribbon components recorded for its
        /// type. Those components only arrive if CreateMapToolsRibbonItems has already filled
        /// toolUiItems.
        /// </summary>
        internal void Initialize() 
        {
            // Casting View to MapView throws InvalidCastException if the presenter's view is of
            // another type.
            MapToolBase.InitializeStatics(_mapPresenter, ((MapView)_mapPresenter.View).Map); 

            // Clearing lets a repeated call start again from an empty registry rather than failing
            // with duplicate-key errors on Add.
            _toolsCollection.Clear();

            #region CommonTools
            MapToolBase pTool = new MapToolPan();
            // The pan tool is created first and also serves as the default that
            // ResetMapToolsStatus activates.
            _defaultTool = pTool;
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolTrackZoomin();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolTrackZoomout();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolFullExtent();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolPreviousView();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolNextView();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolZoomToSelection();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolPanToSelection();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolGoto();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolIdentifier();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new LANNOLOR.Welrilio.MapView.Views.MapTools.BasisTools.MapToolFeatureLookup();
            _toolsCollection.Add(pTool.ToolType, pTool);

            // ResetMapToolsStatus fetches the tool under FeatureLayerToLookup and casts it to
            // MapToolFeatureLayerToLookup. That type must therefore be held by an instance of this
            // class.
            pTool = new LANNOLOR.Welrilio.MapView.Views.MapTools.BasisTools.MapToolFeatureLayerToLookup();
            _toolsCollection.Add(pTool.ToolType, pTool);

            // ResetMapToolsStatus fetches this tool by the DbTargetEditableLayer key and casts it
            // to MapToolEditableDbTargetLayers, so it must report that type.
            pTool = new MapToolEditableDbTargetLayers();
            _toolsCollection.Add(pTool.ToolType, pTool); 
            #endregion 

            #region EditorTools
            pTool = new MapToolCreator();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolDelete();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolEditShape();
            _toolsCollection.Add(pTool.ToolType, pTool);
            
            pTool = new MapToolSpliter();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolAppendPolygon();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolLoadPointsConnection();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolStationConnection();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolChangeElementType();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolOpenClose();
            _toolsCollection.Add(pTool.ToolType, pTool);

            // This tool and the next four that act on a selection are subscribed to
            // MapToolSelectorBase.SelectionChanged at the end of Initialize. Their types must be
            // registered here, or that subscription throws KeyNotFoundException.
            pTool = new MapToolMoveSelection();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolDeleteSelection();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolFlipLinkSelection();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolUnionSelection();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolConnectLoadPointsSelection();
            _toolsCollection.Add(pTool.ToolType, pTool); 
            #endregion

            #region Selection tools
            // ResetMapToolsStatus reads this tool under DbTargetSelectionLayer and casts it to
            // MapToolSelectionLayers, so it must report that type.
            pTool = new MapToolSelectionLayers();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSelectorPoint();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSelectorRectangle();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSelectorPolygon();
            _toolsCollection.Add(pTool.ToolType, pTool);

            // Clear selection is also a selection subscriber. It needs the change notification as
            // well as the ribbon button.
            pTool = new MapToolClearSelection();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSwitchSelection();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSelectEndNodes();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSelectEndLinks();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSelectParallelPipes();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSelectLoops();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSelectConnectedCatchments();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSelectConnectedLoadPoints();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSelectConnectedNodes();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSelectDisconnected();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSelectAll();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSelectionColor();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolSelectByAttribute();
            _toolsCollection.Add(pTool.ToolType, pTool); 
            #endregion

            #region Profiling tools
            pTool = new MapToolCreateFlagPath();
            _toolsCollection.Add(pTool.ToolType, pTool); 
            #endregion 

            #region Validation tools
            pTool = new MapToolPickupInvalidItem();
            _toolsCollection.Add(pTool.ToolType, pTool); 
            #endregion

            #region 2D Flooding tools
            pTool = new MapToolFloodingGridExtentSelect();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolFloodingDefineGridExtent();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolFloodingEditGridExtent();
            _toolsCollection.Add(pTool.ToolType, pTool);

            // ResetMapToolsStatus casts the tool under MeshDefItemType to this class. Its combo
            // box is the item-type editor built in _create2DDomainPageRibbons.
            pTool = new MapToolFloodingMeshDefItemType();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolFloodingMeshDefSelect();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolFloodingMeshDefAdd();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolFloodingMeshDefEdit();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolFloodingMeshDefDelete();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolFloodingGenerateDomain();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolFloodingDomainNodeSelect();
            _toolsCollection.Add(pTool.ToolType, pTool);

            // The boundary-type combo in _create2DBoundariesPageRibbons also takes its Options and
            // DefaultOption from static members of this class.
            pTool = new MapToolFloodingBoundaryType();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolFlooding2DBoundarySelect();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolFlooding2DBoundaryAdd();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolFlooding2DBoundaryEdit();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolFlooding2DBoundaryDelete();
            _toolsCollection.Add(pTool.ToolType, pTool);
            #endregion 


            #region Working Disologger Feature Tools
            // The WD tools are registered like the rest. MapToolWDMoveSelection, under
            // MoveSelectionWD, is one of the selection subscribers below.
            pTool = new MapToolWDCreator();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolWDEditShape();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolWDSpliter();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolWDMoveSelection();
            _toolsCollection.Add(pTool.ToolType, pTool);

            pTool = new MapToolWDDemAllocConnection();
            _toolsCollection.Add(pTool.ToolType, pTool);
            #endregion 

            // MapToolSelectorBase.SelectionChanged is static and shared by every selector, so
            // these nine tools hear every selection change. Each line indexes the registry, so a
            // type that was not registered above throws KeyNotFoundException.
            MapToolSelectorBase.SelectionChanged += _toolsCollection[MapToolType.MoveSelection].SelectionLayerChanged;
            MapToolSelectorBase.SelectionChanged += _toolsCollection[MapToolType.DeleteSelection].SelectionLayerChanged;
            MapToolSelectorBase.SelectionChanged += _toolsCollection[MapToolType.FlipLinkSelection].SelectionLayerChanged;
            MapToolSelectorBase.SelectionChanged += _toolsCollection[MapToolType.UnionSelection].SelectionLayerChanged;
            MapToolSelectorBase.SelectionChanged += _toolsCollection[MapToolType.ConnectLoadPointsSelection].SelectionLayerChanged;
            MapToolSelectorBase.SelectionChanged += _toolsCollection[MapToolType.ClearSelection].SelectionLayerChanged;
            MapToolSelectorBase.SelectionChanged += _toolsCollection[MapToolType.ZoomToSelection].SelectionLayerChanged;
            MapToolSelectorBase.SelectionChanged += _toolsCollection[MapToolType.PanToSelection].SelectionLayerChanged;
            MapToolSelectorBase.SelectionChanged += _toolsCollection[MapToolType.MoveSelectionWD].SelectionLayerChanged;

            // Each tool's own Initialize runs only after every tool exists and the selection
            // subscriptions are in place.
            foreach (MapToolBase tool in _toolsCollection.Values)//tool initial
            {
                tool.Initialize();
            }

            // Ribbon components are handed out last, once the tools are initialized.
            AddingToolUIControls();

            
        }

        /// <summary>
        /// Builds the map adornment options and the network tracing buttons, all starting disabled.
        /// EnableToolsIndependentMenuItems later enables the four adornment checks. The three
        /// tracing buttons are held in no field or component set and get no handler here, so that
        /// method does not reach them.
        /// </summary>
        private void _createMapPageRibbons()
        {
            _legendCheckItem = new BarCheckItem()
            {
                Caption = "Show legend",
                Hint = "Show legend",
                CheckBoxVisibility = CheckBoxVisibility.BeforeText,
                Checked = false,
                Enabled = false,
            };

            _workItem.UIExtensionSites["MapAdornmentGroup"].Add(_legendCheckItem);
            // Each CheckedChanged handler is attached after its item is built, so setting Checked
            // in the initializer does not fire it.
            _legendCheckItem.CheckedChanged += OnShowLegend_CheckedChanged;

            // The scale bar and compass checks start checked, while the legend and geo grid checks
            // start unchecked.
            _scaleBarCheckItem = new BarCheckItem()
            {
                Caption = "Show scale bar",
                Hint = "Show scale bar",
                CheckBoxVisibility = CheckBoxVisibility.BeforeText,
                Checked = true,
                Enabled = false,
            };

            _workItem.UIExtensionSites["MapAdornmentGroup"].Add(_scaleBarCheckItem);
            _scaleBarCheckItem.CheckedChanged += OnShowScalebar_CheckedChanged;

            _combassCheckItem = new BarCheckItem()
            {
                Caption = "Show combass",
                Hint = "Show combass",
                CheckBoxVisibility = CheckBoxVisibility.BeforeText,
                Checked = true,
                Enabled = false,
            };

            _workItem.UIExtensionSites["MapAdornmentGroup"].Add(_combassCheckItem);
            _combassCheckItem.CheckedChanged += OnShowCompass_CheckedChanged;

            _geoGridCheckItem = new BarCheckItem()
            {
                Caption = "Show long/lat grid",
                Hint = "Show long/lat grid",
                CheckBoxVisibility = CheckBoxVisibility.BeforeText,
                Checked = false,
                Enabled = false,
            };

            _workItem.UIExtensionSites["MapAdornmentGroup"].Add(_geoGridCheckItem);

            _geoGridCheckItem.CheckedChanged += OnShowGeoGrid_CheckedChanged;

            // The tracing buttons use check style, so a click toggles a pressed state rather than
            // firing a plain command.
            var networkItem = new BarButtonItem()
            {
                Caption = "Network",
                Hint = "Network",
                Enabled = false,
                ButtonStyle = BarButtonStyle.Check,
            };
            _workItem.UIExtensionSites["MapNetworkTracingGroup"].Add(networkItem);

            var forwardItem = new BarButtonItem()
            {
                Caption = "Forward flow tracing",
                Hint = "Forward flow tracing",
                Enabled = false,
                ButtonStyle = BarButtonStyle.Check,
            };
            _workItem.UIExtensionSites["MapNetworkTracingGroup"].Add(forwardItem);

            var backwardItem = new BarButtonItem()
            {
                Caption = "Backward flow tracing",
                Hint = "Backward flow tracing",
                Enabled = false,
                ButtonStyle = BarButtonStyle.Check,
            };
            _workItem.UIExtensionSites["MapNetworkTracingGroup"].Add(backwardItem);
        }

        /// <summary>
        /// Builds the selection ribbon items. Each button that belongs to a tool is recorded in
        /// toolUiItems under that tool's type, which is how AddingToolUIControls later passes it to
        /// the tool. Only the selection-method combo is kept in a field, so that
        /// EnableToolsIndependentMenuItems can toggle it.
        /// </summary>
        private void _createSelectionPageRibbons()
        {
            var selectionFColorBtn = new BarButtonItem()
            {
                Caption = Properties.Resources.SelectionColourCaption,
                Hint = Properties.Resources.SelectionColourHint,
                LargeGlyph = Properties.Resources.fill_color,
                ButtonStyle = BarButtonStyle.Check,
            };
            _workItem.UIExtensionSites["MapSelectionGroup"].Add(selectionFColorBtn);
            // The selection colour button is recorded under SelectionColor, so it goes to
            // whichever tool is registered for that type.
            toolUiItems[MapToolType.SelectionColor].Add(selectionFColorBtn);

            // The combo holds MyComboBoxItem entries with ids 0 to 3.
            // OnSelectionTypeItemValue_Changed maps those ids to selection options, so the ids and
            // the switch cases must stay in step. DisableTextEditor keeps the user from typing
            // free text.
            var reposSelType = new RepositoryItemComboBox { TextEditStyle = TextEditStyles.DisableTextEditor };

            reposSelType.Items.Add(new MyComboBoxItem(0, Properties.Resources.SelectionTypeNew));
            reposSelType.Items.Add(new MyComboBoxItem(1, Properties.Resources.SelectionTypeAdd));
            reposSelType.Items.Add(new MyComboBoxItem(2, Properties.Resources.SelectionTypeRemove));
            reposSelType.Items.Add(new MyComboBoxItem(3, Properties.Resources.SelectionTypeSelect));
            // The handler is attached to the repository item rather than the bar item. At run time
            // its sender is the editor, which the handler tests for ComboBoxEdit.
            reposSelType.SelectedValueChanged += OnSelectionTypeItemValue_Changed;

            // EditValue starts as the text of the first entry rather than the entry itself.
            // MyComboBoxItem.ToString returns that same text, so the box shows the first option,
            // while MapToolSelectorBase keeps its own current option until the user picks one.
            _selectionTypeItem = new BarEditItem()
            {
                Caption = "Selection method",
                Hint = "Method how the selected items are combined with existing selection",
                Edit = reposSelType,
                EditValue = Properties.Resources.SelectionTypeNew,
                LargeGlyph = Properties.Resources.selection_method,
                Enabled = false,
            };
            // Doubles the default width, so a width of 100 becomes 200.
            _selectionTypeItem.Width = _selectionTypeItem.Width * 2;
            _workItem.UIExtensionSites["MapSelectionGroup"].Add(_selectionTypeItem);
            // Starts a visual group at the item's last link, setting the method combo apart from
            // the colour button before it.
            _selectionTypeItem.Links[_selectionTypeItem.Links.Count - 1].BeginGroup = true;

            var selectionByAttributesBtn = new BarButtonItem()
            {
                Caption = Properties.Resources.SelectbyAttributesCaption,
                Hint = Properties.Resources.SelectbyAttributesHint,
                LargeGlyph = Properties.Resources.select_by_attribute_32px,
                ButtonStyle = BarButtonStyle.Check,
            };
            _workItem.UIExtensionSites["AdvancedSelectionGroup"].Add(selectionByAttributesBtn);
            toolUiItems[MapToolType.SelectByAttribute].Add(selectionByAttributesBtn);

            var selectAllBtn = new BarButtonItem()
            {
                Caption = Properties.Resources.SelectAllCaption,
                Hint = Properties.Resources.SelectAllHint,
                LargeGlyph = Properties.Resources.select_all,
                ButtonStyle = BarButtonStyle.Check,
            };
            _workItem.UIExtensionSites["AdvancedSelectionGroup"].Add(selectAllBtn);

            toolUiItems[MapToolType.SelectAll].Add(selectAllBtn);

            // The expand-selection and topological-selection buttons carry text only, with no
            // glyph. Each is tied to its tool through toolUiItems rather than by a click handler
            // here.
            var selectCatchments = new BarButtonItem()
            {
                Caption = "Select catchments connected to selected nodes/links",
                Hint = "Select catchments connected to selected nodes/links",
                ButtonStyle = BarButtonStyle.Check,
            };
            _workItem.UIExtensionSites["ExpandSelectionGroup"].Add(selectCatchments);
            toolUiItems[MapToolType.SelectConnectedCatchments].Add(selectCatchments);

            var selectLoadPoints = new BarButtonItem()
            {
                Caption = "Select load points connected to selected nodes/links",
                Hint = "Select load points connected to selected nodes/links",
                ButtonStyle = BarButtonStyle.Check,
            };
            _workItem.UIExtensionSites["ExpandSelectionGroup"].Add(selectLoadPoints);
            toolUiItems[MapToolType.SelectConnectedLoadPoints].Add(selectLoadPoints);

            var selectNodeBtn = new BarButtonItem()
            {
                Caption = "Select nodes connected to selected links",
                Hint = "Select nodes connected to selected links",
                ButtonStyle = BarButtonStyle.Check,
            };
            _workItem.UIExtensionSites["ExpandSelectionGroup"].Add(selectNodeBtn);
            toolUiItems[MapToolType.SelectConnectedNodes].Add(selectNodeBtn);

            var selectEndNodes = new BarButtonItem()
            {
                Caption = "Select end nodes",
                Hint = "Select end nodes",
                ButtonStyle = BarButtonStyle.Check,
            };
            _workItem.UIExtensionSites["TopoSelectionGroup"].Add(selectEndNodes);
            toolUiItems[MapToolType.SelectEndNodes].Add(selectEndNodes);

            var selectEndLinks = new BarButtonItem()
            {
                Caption = "Select end pipes",
                Hint = "Select end pipes",
                ButtonStyle = BarButtonStyle.Check,
            };
            _workItem.UIExtensionSites["TopoSelectionGroup"].Add(selectEndLinks);
            toolUiItems[MapToolType.SelectEndLinks].Add(selectEndLinks);

            var selectDisconnectedBtn = new BarButtonItem()
            {
                Caption = "Select disconnected elements",
                Hint = "Select disconnected elements",
                ButtonStyle = BarButtonStyle.Check,
            };
            _workItem.UIExtensionSites["TopoSelectionGroup"].Add(selectDisconnectedBtn);
            toolUiItems[MapToolType.SelectDisconnected].Add(selectDisconnectedBtn);

            var selectLoops = new BarButtonItem()
            {
                Caption = "Select loops",
                Hint = "Select loops",
                ButtonStyle = BarButtonStyle.Check,
            };
            _workItem.UIExtensionSites["TopoSelectionGroup"].Add(selectLoops);
            toolUiItems[MapToolType.SelectLoops].Add(selectLoops);

            var selectParallelPipes = new BarButtonItem()
            {
                Caption = "Select parallel pipes",
                Hint = "Select parallel pipes",
                ButtonStyle = BarButtonStyle.Check,
            };
            _workItem.UIExtensionSites["TopoSelectionGroup"].Add(selectParallelPipes);
            toolUiItems[MapToolType.SelectParallelPipes].Add(selectParallelPipes);
        }

        /// <summary>
        /// Builds the snapping controls: an enable check, a distance spin and a unit combo. Each
        /// handler forwards a change to static snapping setters on MapToolBase.
        /// </summary>
        private void _createEditPageRibbons()
        {
            _enableSnappingItem = new BarCheckItem()
            {
                Caption = "Enable snapping",
                Hint = "Enable snapping when editing",
                CheckBoxVisibility = CheckBoxVisibility.BeforeText,
                Checked = true,
                Enabled = false,
            };

            _workItem.UIExtensionSites["MapSnappingGroup"].Add(_enableSnappingItem);
            // The handler is attached after construction, so the initial Checked value of true
            // does not fire it.
            _enableSnappingItem.CheckedChanged += OnEnableEditSanpping_CheckedChanged;

            // The spin accepts whole numbers from 1 to 100 and starts at 6. Its handler converts
            // the decimal value to double before passing it on.
            RepositoryItemSpinEdit spinEditResp = new RepositoryItemSpinEdit()
            {
                MaxValue = 100,
                MinValue = 1,
                IsFloatValue = false
            };

            spinEditResp.ValueChanged += OnSnappingToleranceItemValue_Changed;
            _snapDistSpinItem = new BarEditItem()
            {
                Caption = "Distance",
                Hint = "Snapping distance value",
                Edit = spinEditResp,
                EditValue = 6,
                Enabled = false
            };

            _workItem.UIExtensionSites["MapSnappingGroup"].Add(_snapDistSpinItem);

            // The items are ToleranceUnit values, and the type handler casts the editor's
            // EditValue to ToleranceUnit.
            var reposTolType = new RepositoryItemComboBox { TextEditStyle = TextEditStyles.DisableTextEditor };
            reposTolType.Items.Add(ToleranceUnit.Pixel);
            reposTolType.Items.Add(ToleranceUnit.Meter);
            reposTolType.SelectedValueChanged += OnSnappingToleranceTypeItemValue_Changed;

            _snapTolarenceTypeItem = new BarEditItem()
            {
                Caption = "Unit",
                Hint = "Snapping distance metrics (screen pixels or world coordinates)",
                Edit = reposTolType,
                EditValue = ToleranceCoordinates.Screen,
                Enabled = false
            };
            // Widens the item by a fifth using integer arithmetic. For a width of 75: 75 * 120 =
            // 9000, then 9000 / 100 = 90. Multiplying first matters, since 120 / 100 alone is 1 in
            // integer division.
            _snapTolarenceTypeItem.Width = _snapTolarenceTypeItem.Width * 120 / 100;

            _workItem.UIExtensionSites["MapSnappingGroup"].Add(_snapTolarenceTypeItem);


        }

        /// <summary>
        /// Builds the 2D domain page groups: display toggles, grid extent tools, mesh definition
        /// tools and domain tools. Each group is created, added to the Flooding2DDomainPage site
        /// and registered as a site under its own name before any items are added to it by that
        /// name.
        /// </summary>
        public void _create2DDomainPageRibbons()
        {
            var displayGrp = new DevExpress.XtraBars.Ribbon.RibbonPageGroup("Display");
            _workItem.UIExtensionSites["Flooding2DDomainPage"].Add(displayGrp);
            // Registering the group as a named site must come before the lookups by
            // "FloodingDomainDisplayGroup" that follow.
            _workItem.RootWorkItem.UIExtensionSites.RegisterSite("FloodingDomainDisplayGroup", displayGrp);

            // The three display checks start checked and disabled. Their handlers set overlay
            // visibility from Checked once EnableToolsIndependentMenuItems enables them.
            _showMeshItem = new BarCheckItem()
            {
                Caption = "Show mesh",
                Hint = "Enable snapping when editing",
                CheckBoxVisibility = CheckBoxVisibility.BeforeText,
                Checked = true,
                Enabled = false,
            };

            _workItem.UIExtensionSites["FloodingDomainDisplayGroup"].Add(_showMeshItem);
            _showMeshItem.CheckedChanged += OnShowMesh_CheckedChanged;

            _showDefinitionItem = new BarCheckItem()
            {
                Caption = "Show definition items",
                Hint = "Show definition items",
                CheckBoxVisibility = CheckBoxVisibility.BeforeText,
                Checked = true,
                Enabled = false,
            };
            _workItem.UIExtensionSites["FloodingDomainDisplayGroup"].Add(_showDefinitionItem);
            _showDefinitionItem.CheckedChanged += OnShowDefinition_CheckedChanged;


            _showTopoDataItem = new BarCheckItem()
            {
                Caption = "Show topographical data",
                Hint = "Show topographical data",
                CheckBoxVisibility = CheckBoxVisibility.BeforeText,
                Checked = true,
                Enabled = false,
            };

            _workItem.UIExtensionSites["FloodingDomainDisplayGroup"].Add(_showTopoDataItem);
            _showTopoDataItem.CheckedChanged += OnShowTopoData_CheckedChanged;

            // The displayGrp variable is reused for each new group. Each group is still registered
            // under a distinct site name.
            displayGrp = new DevExpress.XtraBars.Ribbon.RibbonPageGroup("Grid definition tools");
            _workItem.UIExtensionSites["Flooding2DDomainPage"].Add(displayGrp);
            _workItem.RootWorkItem.UIExtensionSites.RegisterSite("FloodingDomainGridDefGroup", displayGrp);

            // Select grid extent
            var btn = new BarButtonItem
            {
                Caption = "Select grid extent",
                Hint = "Select grid extent",
                ButtonStyle = BarButtonStyle.Check,
                Enabled = false
            };

            _workItem.UIExtensionSites["FloodingDomainGridDefGroup"].Add(btn);
            // Recorded under SelectGridExtent, so MapToolFloodingGridExtentSelect can receive it
            // if it reports that type.
            toolUiItems[MapToolType.SelectGridExtent].Add(btn);

            // Define grid extent
            btn = new BarButtonItem
            {
                Caption = "Draw grid extent",
                Hint = "Draw grid extent",
                ButtonStyle = BarButtonStyle.Check,
                Enabled = false
            };

            _workItem.UIExtensionSites["FloodingDomainGridDefGroup"].Add(btn);
            toolUiItems[MapToolType.DefineGridExtent].Add(btn);

            // Drag grid extent
            btn = new BarButtonItem
            {
                Caption = "Edit grid extent",
                Hint = "Edit grid extent",
                ButtonStyle = BarButtonStyle.Check,
                Enabled = false
            };

            _workItem.UIExtensionSites["FloodingDomainGridDefGroup"].Add(btn);
            toolUiItems[MapToolType.EditGridExtent].Add(btn);

            {
                displayGrp = new DevExpress.XtraBars.Ribbon.RibbonPageGroup("Mesh definition tools");
                _workItem.UIExtensionSites["Flooding2DDomainPage"].Add(displayGrp);
                _workItem.RootWorkItem.UIExtensionSites.RegisterSite("FloodingDomainMeshDefGroup", displayGrp);

                // The combo holds two MyComboBoxItem entries whose ids are MeshDefItemType values.
                // EditValue starts as the Arcs entry, which is also the item type that
                // ResetMapToolsStatus hands to the MeshDefItemType tool.
                var rep = new RepositoryItemComboBox { TextEditStyle = TextEditStyles.DisableTextEditor };
                var item = new MyComboBoxItem(MapToolFloodingMeshDefItemType.MeshDefItemType.Arcs, "Arcs");
                rep.Items.Add(item);
                rep.Items.Add(new MyComboBoxItem(MapToolFloodingMeshDefItemType.MeshDefItemType.LocalArea, "Mark local area"));
                var barEditItem = new BarEditItem()
                {
                    Caption = "Item type",
                    Hint = "Mesh definition item type",
                    Edit = rep,
                    EditValue = item,
                    Enabled = false,
                    Width = 80
                };

                _workItem.UIExtensionSites["FloodingDomainMeshDefGroup"].Add(barEditItem);
                // Recorded under MeshDefItemType, so AddingToolUIControls passes the combo to the
                // registered item-type tool.
                toolUiItems[MapToolType.MeshDefItemType].Add(barEditItem);


                btn = new BarButtonItem
                {
                    Caption = "Select",
                    Hint = "Select mesh definition items",
                    ButtonStyle = BarButtonStyle.Check,
                    Enabled = false
                };

                _workItem.UIExtensionSites["FloodingDomainMeshDefGroup"].Add(btn);
                toolUiItems[MapToolType.SelectMeshDefItem].Add(btn);
                // Starts a group at the Select button, setting the action buttons apart from the
                // type combo.
                btn.Links[btn.Links.Count - 1].BeginGroup = true;

                btn = new BarButtonItem
                {
                    Caption = "Add",
                    Hint = "Add mesh definition items",
                    ButtonStyle = BarButtonStyle.Check,
                    Enabled = false
                };

                _workItem.UIExtensionSites["FloodingDomainMeshDefGroup"].Add(btn);
                toolUiItems[MapToolType.AddMeshDefItem].Add(btn);

                btn = new BarButtonItem
                {
                    Caption = "Edit",
                    Hint = "Edit definition items",
                    ButtonStyle = BarButtonStyle.Check,
                    Enabled = false
                };

                _workItem.UIExtensionSites["FloodingDomainMeshDefGroup"].Add(btn);
                toolUiItems[MapToolType.EditMeshDefItem].Add(btn);

                btn = new BarButtonItem
                {
                    Caption = "Delete",
                    Hint = "Delete mesh definition items",
                    ButtonStyle = BarButtonStyle.Check,
                    Enabled = false
                };

                _workItem.UIExtensionSites["FloodingDomainMeshDefGroup"].Add(btn);
                toolUiItems[MapToolType.DeleteMeshDefItem].Add(btn);

                // This button is added to the group but not recorded in toolUiItems. No tool
                // receives it, and EnableToolsIndependentMenuItems leaves it disabled.
                btn = new BarButtonItem
                {
                    Caption = "Redistribute vertices",
                    Hint = "Redistribute vertices",
                    Enabled = false,
                    ButtonStyle = BarButtonStyle.Check,
                };
                _workItem.UIExtensionSites["FloodingDomainMeshDefGroup"].Add(btn);
            }

            {
                displayGrp = new DevExpress.XtraBars.Ribbon.RibbonPageGroup("Domain tools");
                _workItem.UIExtensionSites["Flooding2DDomainPage"].Add(displayGrp);
                _workItem.RootWorkItem.UIExtensionSites.RegisterSite("FloodingDomainGenerationGroup", displayGrp);

                // The Generate domain button is recorded under GenerateDomain, so
                // MapToolFloodingGenerateDomain receives it through AddingToolUIControls.
                var bar = new BarButtonItem
                {
                    Caption = "Generate domain",
                    Hint = "Generate domain",
                    ButtonStyle = BarButtonStyle.Check,
                    Enabled = false
                };

                _workItem.UIExtensionSites["FloodingDomainGenerationGroup"].Add(bar);
                toolUiItems[MapToolType.GenerateDomain].Add(bar);

                btn = new BarButtonItem
                {
                    Caption = "Select domain node",
                    Hint = "Select domain node",
                    ButtonStyle = BarButtonStyle.Check,
                    Enabled = false
                };

                _workItem.UIExtensionSites["FloodingDomainGenerationGroup"].Add(btn);
                toolUiItems[MapToolType.SelectDomainNode].Add(btn);
            }
        }

        /// <summary>
        /// Builds the boundary definition group on the Flooding2DSpatialDataPage site. It holds a
        /// type combo and Select, Add, Edit and Delete buttons, all disabled at first and each
        /// recorded under its tool type.
        /// </summary>
        public void _create2DBoundariesPageRibbons()
        {
            {
                var displayGrp = new DevExpress.XtraBars.Ribbon.RibbonPageGroup("Boundary definition");
                _workItem.UIExtensionSites["Flooding2DSpatialDataPage"].Add(displayGrp);
                _workItem.RootWorkItem.UIExtensionSites.RegisterSite("Flooding2DBoundariesDefinitionGroup", displayGrp);

                var rep = new RepositoryItemComboBox { TextEditStyle = TextEditStyles.DisableTextEditor };
                // The combo items come from MapToolFloodingBoundaryType.Options, and its initial
                // EditValue from the same class's DefaultOption.
                rep.Items.AddRange(MapToolFloodingBoundaryType.Options);

                var barEditItem = new BarEditItem()
                {
                    Caption = "Type",
                    Hint = "Boundary definition type",
                    Edit = rep,
                    EditValue = MapToolFloodingBoundaryType.DefaultOption,
                    Enabled = false,
                    Width = 80
                };

                _workItem.UIExtensionSites["Flooding2DBoundariesDefinitionGroup"].Add(barEditItem);
                // Recorded under Bnd2DDefType, so the boundary-type combo goes to the tool
                // registered for that type.
                toolUiItems[MapToolType.Bnd2DDefType].Add(barEditItem);

                var btn = new BarButtonItem
                {
                    Caption = "Select",
                    Hint = "Select boundary",
                    ButtonStyle = BarButtonStyle.Check,
                    Enabled = false
                };

                _workItem.UIExtensionSites["Flooding2DBoundariesDefinitionGroup"].Add(btn);
                toolUiItems[MapToolType.Select2DBoundary].Add(btn);
                // Starts a group at Select, setting the four action buttons apart from the type
                // combo.
                btn.Links[btn.Links.Count - 1].BeginGroup = true;

                btn = new BarButtonItem
                {
                    Caption = "Add",
                    Hint = "Add boundary",
                    ButtonStyle = BarButtonStyle.Check,
                    Enabled = false
                };

                _workItem.UIExtensionSites["Flooding2DBoundariesDefinitionGroup"].Add(btn);
                toolUiItems[MapToolType.Add2DBoundary].Add(btn);

                btn = new BarButtonItem
                {
                    Caption = "Edit",
                    Hint = "Edit boundary",
                    ButtonStyle = BarButtonStyle.Check,
                    Enabled = false
                };

                _workItem.UIExtensionSites["Flooding2DBoundariesDefinitionGroup"].Add(btn);
                toolUiItems[MapToolType.Edit2DBoundary].Add(btn);

                btn = new BarButtonItem
                {
                    Caption = "Delete",
                    Hint = "Delete boundary",
                    ButtonStyle = BarButtonStyle.Check,
                    Enabled = false
                };

                _workItem.UIExtensionSites["Flooding2DBoundariesDefinitionGroup"].Add(btn);
                toolUiItems[MapToolType.Delete2DBoundary].Add(btn);
            }
            
        }


        private void OnShowTopoData_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            var checkItem = (BarCheckItem)e.Item;
        }

        /// <summary>
        /// Shows or hides the flooding definition overlays from the check state.
        /// </summary>
        private void OnShowDefinition_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            var checkItem = (BarCheckItem)e.Item;
            // The flooding manager is read from the presenter on every toggle, so the presenter's
            // current manager is the one changed.
            var floodingManager = _mapPresenter.CsMapManager.FloodingMapManager;
            // The three definition overlays share one visibility flag; the map's overlays are rebuilt
            // before the redraw so the change shows.
            floodingManager.GridExtentOverlay.IsVisible = checkItem.Checked;
            floodingManager.MeshArcsOverlay.IsVisible = checkItem.Checked;
            floodingManager.MeshLocalAreasOverlay.IsVisible = checkItem.Checked;
            _mapPresenter.View.ResetOverlaysRefresh(new Overlay[] { floodingManager.GridExtentOverlay, floodingManager.MeshArcsOverlay, floodingManager.MeshLocalAreasOverlay });
        }

        /// <summary>
        /// Shows or hides the flooding grid and mesh overlays from the check state.
        /// </summary>
        private void OnShowMesh_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            var checkItem = (BarCheckItem)e.Item;
            // Grid and mesh overlays toggle together; the map's overlays are rebuilt before the refresh.
            _mapPresenter.CsMapManager.FloodingMapManager.GridOverlay.IsVisible = checkItem.Checked;
            _mapPresenter.CsMapManager.FloodingMapManager.MeshOverlay.IsVisible = checkItem.Checked;
            _mapPresenter.View.ResetOverlaysRefresh(new Overlay[] { _mapPresenter.CsMapManager.FloodingMapManager.MeshOverlay, _mapPresenter.CsMapManager.FloodingMapManager.GridOverlay });
        }
        
        /// <summary>
        /// Entry point for all ribbon items. It must run after MapPresenter is set, and before
        /// Initialize and ResetMapTools. Initialize hands out the components it records, and
        /// ResetMapTools dereferences the bar item fields it fills.
        /// </summary>
        public void CreateMapToolsRibbonItems()
        {
            _createMapPageRibbons();

            _createSelectionPageRibbons();

            _createEditPageRibbons();

            _create2DDomainPageRibbons();

            _create2DBoundariesPageRibbons();
        }

        /// <summary>
        /// Turns the chosen combo entry into the static selection option shared by the selector
        /// tools. For example, picking the entry with id 2 sets RemoveSelection. An id outside 0 to
        /// 3 falls to the default case and leaves the option unchanged, and a sender that is not a
        /// ComboBoxEdit is ignored.
        /// </summary>
        private void OnSelectionTypeItemValue_Changed(object sender, EventArgs e)
        {
            var combx = sender as ComboBoxEdit;
            if (combx != null)
            {
                var selItem = (MyComboBoxItem)combx.SelectedItem;
                // Id is stored as object, so this cast unboxes the int given to MyComboBoxItem. An
                // id of any other type would throw InvalidCastException.
                switch ((int)selItem.Id)
                {
                    case 0:
                        MapToolSelectorBase.SelectionOption = MapToolSelectorBase.SelectionOptionEnum.NewSelection;
                        break;
                    case 1:
                        MapToolSelectorBase.SelectionOption = MapToolSelectorBase.SelectionOptionEnum.AppendSelection;
                        break;
                    case 2:
                        MapToolSelectorBase.SelectionOption = MapToolSelectorBase.SelectionOptionEnum.RemoveSelection;
                        break;
                    case 3:
                        MapToolSelectorBase.SelectionOption = MapToolSelectorBase.SelectionOptionEnum.SelectSelection;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Passes the chosen unit to MapToolBase. The direct casts expect a ComboBoxEdit sender
        /// holding a ToleranceUnit value.
        /// </summary>
        private void OnSnappingToleranceTypeItemValue_Changed(object sender, EventArgs e)
        {
            var combx = (ComboBoxEdit)sender;
            ToleranceUnit unit = (ToleranceUnit)combx.EditValue;
            MapToolBase.SetMapSnappingToleranceType(unit);

        }

        /// <summary>
        /// SpinEdit.Value is a decimal, so it is cast to double for MapToolBase; a spin value of 6
        /// arrives as 6.0.
        /// </summary>
        private void OnSnappingToleranceItemValue_Changed(object sender, EventArgs e)
        {
            var txtbox = (SpinEdit)sender;
            MapToolBase.SetMapSnappingTolerance((double)txtbox.Value);
        }

        /// <summary>
        /// Forwards the check state to the static snapping switch on MapToolBase.
        /// </summary>
        private void OnEnableEditSanpping_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            BarCheckItem checkItem = ((BarCheckItem)e.Item);
            MapToolBase.EnableMapSnapping(checkItem.Checked);
        }

        /// <summary>
        /// Changes geo-grid visibility through the background map manager, then redraws both the
        /// background overlay and the geo-grid overlay.
        /// </summary>
        private void OnShowGeoGrid_CheckedChanged(object sender, ItemClickEventArgs e)
        {

            BarCheckItem checkItem = (BarCheckItem)e.Item;
            var bkManager = _mapPresenter.BackgroundMapManager;
            bkManager.MapGeoGridVisible(checkItem.Checked);

            MapToolBase.MapRefresh(bkManager.BackgroundMapOverlay, bkManager.MzGeoGridOverlay);
        }

        /// <summary>
        /// The compass and scale bar are layers toggled directly on the adornments manager, while
        /// the legend goes through a manager method. All three adornment handlers redraw only the
        /// shared adornment overlay.
        /// </summary>
        private void OnShowCompass_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            BarCheckItem checkItem = ((BarCheckItem)e.Item);
            _mapPresenter.AdornmentsManager.CompassLayer.IsVisible = checkItem.Checked;
            MapToolBase.MapRefresh(MapToolBase.AdornmentOverlay);
        }

        private void OnShowScalebar_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            BarCheckItem checkItem = ((BarCheckItem)e.Item);
            _mapPresenter.AdornmentsManager.ScaleBarLayer.IsVisible = checkItem.Checked;
            MapToolBase.MapRefresh(MapToolBase.AdornmentOverlay);
        }

        private void OnShowLegend_CheckedChanged(object sender, ItemClickEventArgs e)
        {
            BarCheckItem checkItem = ((BarCheckItem)e.Item);
            _mapPresenter.AdornmentsManager.MapLegendVisible(checkItem.Checked);
            MapToolBase.MapRefresh(MapToolBase.AdornmentOverlay);
        }


        /// <summary>
        /// Returns the tools to a neutral state in three steps: it rebinds the control events,
        /// resets tool status and the selection, then disables the tool-independent items. It needs
        /// Initialize and CreateMapToolsRibbonItems to have run, because it uses the default tool
        /// and the bar item fields.
        /// </summary>
        internal void ResetMapTools()
        {
            ToolsBindingControlEvent();
            ResetMapToolsStatus();
            EnableToolsIndependentMenuItems(false);
        }

        /// <summary>
        /// Activates the pan tool and empties the static selection id set. It then refreshes every
        /// tool's controls, clears the layer choices on the lookup, editable-layer and
        /// selection-layer tools, and sets the mesh item type back to Arcs. Finally it reapplies
        /// the default selection layer styles.
        /// </summary>
        internal void ResetMapToolsStatus()
        {
            _defaultTool.Activate();

            // Clearing the selection first means the status update that follows runs against an
            // empty selection.
            MapToolSelectorBase.SelectionMuids.Clear();
            ToolsUIItemsStatusUpdate(); 
            ((MapToolFeatureLayerToLookup)_toolsCollection[MapToolType.FeatureLayerToLookup]).SetCurEditableDbTargetLayer(null);
            ((MapToolSelectionLayers)_toolsCollection[MapToolType.DbTargetSelectionLayer]).SetSelectionLayers(null);
            ((MapToolEditableDbTargetLayers)_toolsCollection[MapToolType.DbTargetEditableLayer]).SetCurEditableDbTargetLayer(null);
            ((MapToolFloodingMeshDefItemType)_toolsCollection[MapToolType.MeshDefItemType]).SetCurDefItemType(new MyComboBoxItem(MapToolFloodingMeshDefItemType.MeshDefItemType.Arcs, "Arcs"));

            // Replaces the selection layer's default styles at ZoomLevel01: a capital-style point,
            // a canal-style line, and an evergreen area whose outline is set to steel blue before
            // the area style is wrapped.
            MapToolSelectorBase.MapSelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle = new SelectionPointStyle(PointStyles.Capital2);
            MapToolSelectorBase.MapSelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle = new SelectionLineStyle(LineStyles.Canal1);
            AreaStyle selAreaStyle = AreaStyles.Evergreen1;
            selAreaStyle.OutlinePen.Color = GeoColor.StandardColors.SteelBlue;
            MapToolSelectorBase.MapSelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle = new SelectionAreaStyle(selAreaStyle);
        }

        /// <summary>
        /// For every registered tool, binds its control events and then refreshes its control
        /// state. The status update uses the controls that the binding has just wired.
        /// </summary>
        private void ToolsBindingControlEvent()
        {
            foreach (MapToolBase tool in _toolsCollection.Values)
            {
                tool.BindingUIControlsEvent();
                tool.UpdateControlsStatus();
            }
        }

        /// <summary>
        /// For each tool type in toolUiItems that has a registered tool, passes every recorded
        /// component to that tool and then refreshes the tool's control state once. For example, a
        /// type with two components gets two AddingToolControl calls and one UpdateControlsStatus
        /// call. Types without a registered tool are skipped here and handled by
        /// EnableToolsIndependentMenuItems.
        /// </summary>
        internal void AddingToolUIControls()
        {
            foreach (var curPair in toolUiItems)
            {
                if (_toolsCollection.ContainsKey(curPair.Key))
                {
                    var tool = _toolsCollection[curPair.Key];
                    foreach (Component item in curPair.Value)
                    {
                        tool.AddingToolControl(item);
                    }
                    tool.UpdateControlsStatus();
                }
            }
        }

        /// <summary>
        /// With no argument, every tool refreshes its controls. Otherwise only tools that are
        /// instances of baseType, including subclasses, are refreshed; passing
        /// typeof(MapToolSelectorBase), for example, updates just the tools derived from it.
        /// </summary>
        internal void ToolsUIItemsStatusUpdate(Type baseType = null)
        {
            foreach (var kp in _toolsCollection)
            {
                if (baseType == null || baseType.IsInstanceOfType(kp.Value))
                    kp.Value.UpdateControlsStatus();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a type that Initialize did not register.
        /// </summary>
        internal MapToolBase GetMapTool(MapToolType toolType)
        {
            return _toolsCollection[toolType];
        }

        /// <summary>
        /// Returns the live registry, so changes made through it affect the manager directly.
        /// </summary>
        internal Dictionary<MapToolType, MapToolBase> ToolsCollection
        {
            get { return _toolsCollection; }
        }

        /// <summary>
        /// Delegates to the static check on MapToolBase for whether the active tool is an editing
        /// tool.
        /// </summary>
        public bool IsEditingMode()
        {
            return MapToolBase.IsCurrentToolEditing();
        }

        /// <summary>
        /// Enables or disables the eleven option items held in fields, plus every component
        /// recorded under a tool type that has no registered tool. Components of registered tools
        /// are skipped and left to their tools' UpdateControlsStatus. Because the fields are
        /// dereferenced directly, this throws NullReferenceException if the ribbon has not been
        /// built.
        /// </summary>
        public void EnableToolsIndependentMenuItems(bool enable)
        {
            this._combassCheckItem.Enabled = enable;
            this._legendCheckItem.Enabled = enable;
            this._scaleBarCheckItem.Enabled = enable;
            this._geoGridCheckItem.Enabled = enable;

            this._snapDistSpinItem.Enabled = enable;
            this._snapTolarenceTypeItem.Enabled = enable;
            this._enableSnappingItem.Enabled = enable;
            this._selectionTypeItem.Enabled = enable;
            this._showMeshItem.Enabled = enable;
            this._showDefinitionItem.Enabled = enable;
            this._showTopoDataItem.Enabled = enable;

            foreach (var curPair in toolUiItems)
            {
                if (!_toolsCollection.ContainsKey(curPair.Key))
                {
                    foreach (Component item in curPair.Value)
                    {
                        // Components may be WinForms ToolStripItems or DevExpress BarItems. The
                        // continue skips the BarItem test once a match is found, and components of
                        // any other type are left unchanged.
                        var toolStrpitem = item as ToolStripItem;
                        if (toolStrpitem != null)
                        {
                            toolStrpitem.Enabled = enable;
                            continue;
                        }
                        var bartItem = item as BarItem;
                        if (bartItem != null)
                        {
                            bartItem.Enabled = enable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A combo entry that pairs an id with display text. The id is an object, so it can hold
        /// the ints of the selection-method combo or the MeshDefItemType values of the mesh combo.
        /// </summary>
        public class MyComboBoxItem
        {
            public object Id;
            public string Text;
            public MyComboBoxItem(object id, string text)
            {
                this.Id = id;
                this.Text = text;
            }

            /// <summary>
            /// The combo shows an item's ToString, so this makes Text the visible label. It is also
            /// why a plain string EditValue equal to Text displays the same way.
            /// </summary>
            public override string ToString()
            {
                return this.Text;
            }
        }
    } 
}
