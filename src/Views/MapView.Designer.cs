using LANNOLOR.Welrilio.MapView.Views.MapTools;

namespace LANNOLOR.Welrilio.MapView.Views
{
    partial class MapView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


      
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_presenter != null) _presenter.Dispose();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mapBarGeneral = new DevExpress.XtraBars.Bar();
            this.barBtnPan = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnZoomIn = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnZoomOut = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnToPrevious = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnToNext = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnFullExtent = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnGoTo = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnIdentify = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnSetFlag = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnRepair = new DevExpress.XtraBars.BarButtonItem();
            this.barButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnOpenCloaseElement = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnZoomToSelection = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnPanToSelection = new DevExpress.XtraBars.BarButtonItem();
            this._winformsMap = new ThinkGeo.MapSuite.DesktopEdition.WinformsMap();
            this.labelMapInit = new System.Windows.Forms.Label();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripLocation = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.panelMap = new System.Windows.Forms.Panel();
            this.mapBarManager = new DevExpress.XtraBars.BarManager(this.components);
            this.mapBarSelection = new DevExpress.XtraBars.Bar();
            this.barBtnSelectionManager = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnSelectByClick = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnSelectByRect = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnSelectByPolygon = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnClearSelection = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnInvertSelection = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnMoveSelection = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnDeleteSelection = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnFlipSelectedLinks = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnUnionSelection = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnConnectSelectedLoadPoints = new DevExpress.XtraBars.BarButtonItem();
            this.mapBarLayerEditing = new DevExpress.XtraBars.Bar();
            this.barEditLayersToEdit = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemComboBox1 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.barBtnDrawing = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnDelete = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnEdit = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnSplit = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnAppendCatchment = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnConnectLoadPoint = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnConnectStation = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnConnectDemAlloc = new DevExpress.XtraBars.BarButtonItem();
            this.barBtnChangeElemType = new DevExpress.XtraBars.BarButtonItem();
            this.mapBarLookup = new DevExpress.XtraBars.Bar();
            this.barEditItemLookupDbLayer = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemComboBox2 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.barEditItemLookup = new DevExpress.XtraBars.BarEditItem();
            this.repositoryItemPopupContainerEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.repositoryItemComboBox3 = new DevExpress.XtraEditors.Repository.RepositoryItemComboBox();
            this.statusStrip.SuspendLayout();
            this.panelMap.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mapBarManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPopupContainerEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox3)).BeginInit();
            this.SuspendLayout();
            // 
            // mapBarGeneral
            // 
            this.mapBarGeneral.BarName = "General Tools";
            this.mapBarGeneral.DockCol = 0;
            this.mapBarGeneral.DockRow = 0;
            this.mapBarGeneral.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.mapBarGeneral.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnPan),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnZoomIn),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnZoomOut),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnToPrevious),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnToNext),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnFullExtent),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnGoTo),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnIdentify, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnSetFlag),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnRepair)});
            this.mapBarGeneral.Offset = 1;
            this.mapBarGeneral.Text = "General Tools";
            // 
            // barBtnPan
            // 
            this.barBtnPan.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnPan.Caption = "Pan";
            this.barBtnPan.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.whole_hand_16px;
            this.barBtnPan.Hint = "Pan on the map";
            this.barBtnPan.Id = 0;
            this.barBtnPan.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.whole_hand;
            this.barBtnPan.Name = "barBtnPan";
            // 
            // barBtnZoomIn
            // 
            this.barBtnZoomIn.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnZoomIn.Caption = "Zoom in";
            this.barBtnZoomIn.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.zoom_in_16px;
            this.barBtnZoomIn.Hint = "Zoom in";
            this.barBtnZoomIn.Id = 1;
            this.barBtnZoomIn.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.zoom_in;
            this.barBtnZoomIn.Name = "barBtnZoomIn";
            // 
            // barBtnZoomOut
            // 
            this.barBtnZoomOut.Caption = "Out";
            this.barBtnZoomOut.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.zoom_out_16px;
            this.barBtnZoomOut.Id = 40;
            this.barBtnZoomOut.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.zoom_out_32px;
            this.barBtnZoomOut.Name = "barBtnZoomOut";
            // 
            // barBtnToPrevious
            // 
            this.barBtnToPrevious.Caption = "Go to previous view";
            this.barBtnToPrevious.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.previous_16px;
            this.barBtnToPrevious.Hint = "Go to previous view";
            this.barBtnToPrevious.Id = 2;
            this.barBtnToPrevious.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.previous;
            this.barBtnToPrevious.Name = "barBtnToPrevious";
            // 
            // barBtnToNext
            // 
            this.barBtnToNext.Caption = "Go to next view";
            this.barBtnToNext.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.next_16px;
            this.barBtnToNext.Hint = "Go to next view";
            this.barBtnToNext.Id = 3;
            this.barBtnToNext.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.next;
            this.barBtnToNext.Name = "barBtnToNext";
            // 
            // barBtnFullExtent
            // 
            this.barBtnFullExtent.Caption = "Full extent";
            this.barBtnFullExtent.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.globe_filled_16px;
            this.barBtnFullExtent.Hint = "Zoom to full extent";
            this.barBtnFullExtent.Id = 4;
            this.barBtnFullExtent.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.globe_filled_32px;
            this.barBtnFullExtent.Name = "barBtnFullExtent";
            // 
            // barBtnGoTo
            // 
            this.barBtnGoTo.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnGoTo.Caption = "Goto";
            this.barBtnGoTo.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.go_16px;
            this.barBtnGoTo.Hint = "Click on map feature to go to its editor";
            this.barBtnGoTo.Id = 7;
            this.barBtnGoTo.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.go_32px;
            this.barBtnGoTo.Name = "barBtnGoTo";
            // 
            // barBtnIdentify
            // 
            this.barBtnIdentify.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnIdentify.Caption = "Identify";
            this.barBtnIdentify.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.info_16px;
            this.barBtnIdentify.Id = 41;
            this.barBtnIdentify.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.info_32px;
            this.barBtnIdentify.Name = "barBtnIdentify";
            // 
            // barBtnSetFlag
            // 
            this.barBtnSetFlag.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnSetFlag.Caption = "Set flag";
            this.barBtnSetFlag.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.flag_16px;
            this.barBtnSetFlag.Hint = "Set flag";
            this.barBtnSetFlag.Id = 29;
            this.barBtnSetFlag.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.flag;
            this.barBtnSetFlag.Name = "barBtnSetFlag";
            // 
            // barBtnRepair
            // 
            this.barBtnRepair.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnRepair.Caption = "Repair";
            this.barBtnRepair.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.maintenance_16px;
            this.barBtnRepair.Hint = "Pickup invalid item and repair in editor";
            this.barBtnRepair.Id = 30;
            this.barBtnRepair.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.maintenance;
            this.barBtnRepair.Name = "barBtnRepair";
            // 
            // barButtonItem1
            // 
            this.barButtonItem1.Caption = "barButtonItem1";
            this.barButtonItem1.Id = 31;
            this.barButtonItem1.Name = "barButtonItem1";
            // 
            // barBtnOpenCloaseElement
            // 
            this.barBtnOpenCloaseElement.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnOpenCloaseElement.Caption = "Open/Close element";
            this.barBtnOpenCloaseElement.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.toggle_on_16px;
            this.barBtnOpenCloaseElement.Hint = "Make element open or close";
            this.barBtnOpenCloaseElement.Id = 31;
            this.barBtnOpenCloaseElement.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.toggle_on_32px;
            this.barBtnOpenCloaseElement.Name = "barBtnOpenCloaseElement";
            // 
            // barBtnZoomToSelection
            // 
            this.barBtnZoomToSelection.Caption = "Zoom to selection";
            this.barBtnZoomToSelection.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.fine_print_16px;
            this.barBtnZoomToSelection.Hint = "Zoom to selection";
            this.barBtnZoomToSelection.Id = 5;
            this.barBtnZoomToSelection.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.zoom_to_selection;
            this.barBtnZoomToSelection.Name = "barBtnZoomToSelection";
            // 
            // barBtnPanToSelection
            // 
            this.barBtnPanToSelection.Caption = "Pan to selection";
            this.barBtnPanToSelection.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.right_round_16px;
            this.barBtnPanToSelection.Hint = "Pan to selection";
            this.barBtnPanToSelection.Id = 6;
            this.barBtnPanToSelection.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.right_round;
            this.barBtnPanToSelection.Name = "barBtnPanToSelection";
            // 
            // _winformsMap
            // 
            this._winformsMap.BackColor = System.Drawing.Color.White;
            this._winformsMap.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.Default;
            this._winformsMap.CurrentScale = 1126.46444320679D;
            this._winformsMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this._winformsMap.DrawingQuality = ThinkGeo.MapSuite.Core.DrawingQuality.Default;
            this._winformsMap.Location = new System.Drawing.Point(0, 0);
            this._winformsMap.MapFocusMode = ThinkGeo.MapSuite.DesktopEdition.MapFocusMode.StayAtLocation;
            this._winformsMap.MapResizeMode = ThinkGeo.MapSuite.Core.MapResizeMode.CurrentExtentCenter;
            this._winformsMap.MapUnit = ThinkGeo.MapSuite.Core.GeographyUnit.DecimalDegree;
            this._winformsMap.MaximumScale = 80000000000000D;
            this._winformsMap.MinimumScale = 200D;
            this._winformsMap.Name = "_winformsMap";
            this._winformsMap.Size = new System.Drawing.Size(1482, 335);
            this._winformsMap.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
            this._winformsMap.TabIndex = 1;
            this._winformsMap.Text = "winformsMap";
            this._winformsMap.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this._winformsMap.ThreadingMode = ThinkGeo.MapSuite.DesktopEdition.MapThreadingMode.Multiple;
            this._winformsMap.ZoomLevelSnapping = ThinkGeo.MapSuite.DesktopEdition.ZoomLevelSnappingMode.None;
            this._winformsMap.MouseMove += new System.Windows.Forms.MouseEventHandler(this._winformsMap_MouseMove);
            this._winformsMap.CurrentExtentChanged += new System.EventHandler<ThinkGeo.MapSuite.DesktopEdition.CurrentExtentChangedWinformsMapEventArgs>(this._winformsMap_CurrentExtentChanged);
            this._winformsMap.CurrentScaleChanged += new System.EventHandler<ThinkGeo.MapSuite.DesktopEdition.CurrentScaleChangedWinformsMapEventArgs>(this._winformsMap_CurrentScaleChanged);
            // 
            // labelMapInit
            // 
            this.labelMapInit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelMapInit.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelMapInit.Location = new System.Drawing.Point(0, 0);
            this.labelMapInit.Name = "labelMapInit";
            this.labelMapInit.Size = new System.Drawing.Size(1482, 335);
            this.labelMapInit.TabIndex = 11;
            this.labelMapInit.Text = "Map initializing...";
            this.labelMapInit.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // statusStrip
            // 
            this.statusStrip.GripMargin = new System.Windows.Forms.Padding(0);
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLocation,
            this.toolStripProgressBar});
            this.statusStrip.Location = new System.Drawing.Point(0, 366);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(1482, 22);
            this.statusStrip.TabIndex = 14;
            this.statusStrip.Text = "statusStrip1";
            // 
            // toolStripLocation
            // 
            this.toolStripLocation.AutoSize = false;
            this.toolStripLocation.AutoToolTip = true;
            this.toolStripLocation.BackColor = System.Drawing.SystemColors.Control;
            this.toolStripLocation.Name = "toolStripLocation";
            this.toolStripLocation.Size = new System.Drawing.Size(1265, 17);
            this.toolStripLocation.Spring = true;
            this.toolStripLocation.ToolTipText = "Mouse track";
            // 
            // toolStripProgressBar
            // 
            this.toolStripProgressBar.AutoToolTip = true;
            this.toolStripProgressBar.Name = "toolStripProgressBar";
            this.toolStripProgressBar.Size = new System.Drawing.Size(200, 16);
            this.toolStripProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.toolStripProgressBar.ToolTipText = "Map loading progress";
            // 
            // panelMap
            // 
            this.panelMap.Controls.Add(this.labelMapInit);
            this.panelMap.Controls.Add(this._winformsMap);
            this.panelMap.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMap.Location = new System.Drawing.Point(0, 31);
            this.panelMap.Name = "panelMap";
            this.panelMap.Size = new System.Drawing.Size(1482, 335);
            this.panelMap.TabIndex = 15;
            // 
            // mapBarManager
            // 
            this.mapBarManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.mapBarGeneral,
            this.mapBarSelection,
            this.mapBarLayerEditing,
            this.mapBarLookup});
            this.mapBarManager.DockControls.Add(this.barDockControlTop);
            this.mapBarManager.DockControls.Add(this.barDockControlBottom);
            this.mapBarManager.DockControls.Add(this.barDockControlLeft);
            this.mapBarManager.DockControls.Add(this.barDockControlRight);
            this.mapBarManager.Form = this;
            this.mapBarManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.barBtnPan,
            this.barBtnZoomIn,
            this.barBtnToPrevious,
            this.barBtnToNext,
            this.barBtnFullExtent,
            this.barBtnSelectionManager,
            this.barBtnZoomToSelection,
            this.barBtnPanToSelection,
            this.barBtnGoTo,
            this.barBtnSelectByClick,
            this.barBtnSelectByRect,
            this.barBtnSelectByPolygon,
            this.barBtnClearSelection,
            this.barBtnInvertSelection,
            this.barBtnMoveSelection,
            this.barBtnDeleteSelection,
            this.barBtnFlipSelectedLinks,
            this.barBtnUnionSelection,
            this.barEditLayersToEdit,
            this.barBtnDrawing,
            this.barBtnDelete,
            this.barBtnEdit,
            this.barBtnSplit,
            this.barBtnAppendCatchment,
            this.barBtnConnectLoadPoint,
            this.barBtnConnectDemAlloc,
            this.barBtnConnectStation,
            this.barBtnConnectSelectedLoadPoints,
            this.barBtnChangeElemType,
            this.barBtnSetFlag,
            this.barBtnRepair,
            this.barBtnOpenCloaseElement,
            this.barButtonItem1,
            this.barEditItemLookupDbLayer,
            this.barEditItemLookup,
            this.barBtnZoomOut,
            this.barBtnIdentify});
            this.mapBarManager.MaxItemId = 42;
            this.mapBarManager.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemComboBox1,
            this.repositoryItemComboBox2,
            this.repositoryItemComboBox3,
            this.repositoryItemPopupContainerEdit1});
            // 
            // mapBarSelection
            // 
            this.mapBarSelection.BarName = "Selection tools";
            this.mapBarSelection.DockCol = 1;
            this.mapBarSelection.DockRow = 0;
            this.mapBarSelection.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.mapBarSelection.FloatLocation = new System.Drawing.Point(4, 139);
            this.mapBarSelection.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnSelectionManager),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnZoomToSelection, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnPanToSelection),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnSelectByClick, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnSelectByRect),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnSelectByPolygon),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnClearSelection),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnInvertSelection),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnMoveSelection, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnDeleteSelection),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnFlipSelectedLinks),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnUnionSelection),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnConnectSelectedLoadPoints)});
            this.mapBarSelection.Text = "Selection tools";
            // 
            // barBtnSelectionManager
            // 
            this.barBtnSelectionManager.Caption = "Layer selection manager";
            this.barBtnSelectionManager.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.layers_16px;
            this.barBtnSelectionManager.Hint = "Layer selection manager";
            this.barBtnSelectionManager.Id = 8;
            this.barBtnSelectionManager.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.layers;
            this.barBtnSelectionManager.Name = "barBtnSelectionManager";
            // 
            // barBtnSelectByClick
            // 
            this.barBtnSelectByClick.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnSelectByClick.Caption = "Select by click";
            this.barBtnSelectByClick.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.mouse_left_click_16px;
            this.barBtnSelectByClick.Hint = "Select by click";
            this.barBtnSelectByClick.Id = 9;
            this.barBtnSelectByClick.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.mouse_left_click;
            this.barBtnSelectByClick.Name = "barBtnSelectByClick";
            // 
            // barBtnSelectByRect
            // 
            this.barBtnSelectByRect.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnSelectByRect.Caption = "Select by rectangle";
            this.barBtnSelectByRect.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.rectangle_filled_16px;
            this.barBtnSelectByRect.Hint = "Select by rectangle";
            this.barBtnSelectByRect.Id = 10;
            this.barBtnSelectByRect.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.rectangle_filled;
            this.barBtnSelectByRect.Name = "barBtnSelectByRect";
            // 
            // barBtnSelectByPolygon
            // 
            this.barBtnSelectByPolygon.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnSelectByPolygon.Caption = "Select by polygon";
            this.barBtnSelectByPolygon.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.polygon_16px;
            this.barBtnSelectByPolygon.Hint = "Select by polygon";
            this.barBtnSelectByPolygon.Id = 11;
            this.barBtnSelectByPolygon.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.polygon;
            this.barBtnSelectByPolygon.Name = "barBtnSelectByPolygon";
            // 
            // barBtnClearSelection
            // 
            this.barBtnClearSelection.Caption = "Clear selection";
            this.barBtnClearSelection.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.clear_filters_16px;
            this.barBtnClearSelection.Hint = "Clear selection";
            this.barBtnClearSelection.Id = 12;
            this.barBtnClearSelection.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.clear_filters_32px;
            this.barBtnClearSelection.Name = "barBtnClearSelection";
            // 
            // barBtnInvertSelection
            // 
            this.barBtnInvertSelection.Caption = "Invert selection";
            this.barBtnInvertSelection.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.invert_selection_16px;
            this.barBtnInvertSelection.Hint = "Invert selection";
            this.barBtnInvertSelection.Id = 13;
            this.barBtnInvertSelection.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.invert_selection;
            this.barBtnInvertSelection.Name = "barBtnInvertSelection";
            // 
            // barBtnMoveSelection
            // 
            this.barBtnMoveSelection.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnMoveSelection.Caption = "Move selection";
            this.barBtnMoveSelection.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.move_by_trolley_16px;
            this.barBtnMoveSelection.Hint = "Move selection";
            this.barBtnMoveSelection.Id = 14;
            this.barBtnMoveSelection.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.move_by_trolley;
            this.barBtnMoveSelection.Name = "barBtnMoveSelection";
            // 
            // barBtnDeleteSelection
            // 
            this.barBtnDeleteSelection.Caption = "Delete selection";
            this.barBtnDeleteSelection.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.delete_property_16px;
            this.barBtnDeleteSelection.Hint = "Delete selection";
            this.barBtnDeleteSelection.Id = 15;
            this.barBtnDeleteSelection.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.delete_selection;
            this.barBtnDeleteSelection.Name = "barBtnDeleteSelection";
            // 
            // barBtnFlipSelectedLinks
            // 
            this.barBtnFlipSelectedLinks.Caption = "Flip selected links";
            this.barBtnFlipSelectedLinks.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.flip_horizontal_16px;
            this.barBtnFlipSelectedLinks.Hint = "Flip selected links";
            this.barBtnFlipSelectedLinks.Id = 16;
            this.barBtnFlipSelectedLinks.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.flip_horizontal;
            this.barBtnFlipSelectedLinks.Name = "barBtnFlipSelectedLinks";
            // 
            // barBtnUnionSelection
            // 
            this.barBtnUnionSelection.Caption = "Union selection";
            this.barBtnUnionSelection.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.merge_16px;
            this.barBtnUnionSelection.Hint = "Union selection";
            this.barBtnUnionSelection.Id = 17;
            this.barBtnUnionSelection.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.merge;
            this.barBtnUnionSelection.Name = "barBtnUnionSelection";
            // 
            // barBtnConnectSelectedLoadPoints
            // 
            this.barBtnConnectSelectedLoadPoints.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnConnectSelectedLoadPoints.Caption = "Connect selected load points";
            this.barBtnConnectSelectedLoadPoints.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.copy_link_filled_16px;
            this.barBtnConnectSelectedLoadPoints.Hint = "Connect selected load points";
            this.barBtnConnectSelectedLoadPoints.Id = 18;
            this.barBtnConnectSelectedLoadPoints.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.copy_link_filled_32px;
            this.barBtnConnectSelectedLoadPoints.Name = "barBtnConnectSelectedLoadPoints";
            // 
            // mapBarLayerEditing
            // 
            this.mapBarLayerEditing.BarName = "Layer editing tools";
            this.mapBarLayerEditing.DockCol = 2;
            this.mapBarLayerEditing.DockRow = 0;
            this.mapBarLayerEditing.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.mapBarLayerEditing.FloatLocation = new System.Drawing.Point(48, 162);
            this.mapBarLayerEditing.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barEditLayersToEdit),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnDrawing, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnDelete),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnEdit),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnSplit),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnAppendCatchment),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnConnectLoadPoint),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnConnectStation),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnConnectDemAlloc),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnChangeElemType),
            new DevExpress.XtraBars.LinkPersistInfo(this.barBtnOpenCloaseElement)});
            this.mapBarLayerEditing.Text = "Layer editing tools";
            // 
            // barEditLayersToEdit
            // 
            this.barEditLayersToEdit.Caption = "Layer to edit";
            this.barEditLayersToEdit.Edit = this.repositoryItemComboBox1;
            this.barEditLayersToEdit.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.layers_filled_16px;
            this.barEditLayersToEdit.Id = 19;
            this.barEditLayersToEdit.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.layers_filled;
            this.barEditLayersToEdit.Name = "barEditLayersToEdit";
            this.barEditLayersToEdit.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.barEditLayersToEdit.Width = 100;
            // 
            // repositoryItemComboBox1
            // 
            this.repositoryItemComboBox1.AutoHeight = false;
            this.repositoryItemComboBox1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemComboBox1.Name = "repositoryItemComboBox1";
            this.repositoryItemComboBox1.NullText = "Target layer";
            this.repositoryItemComboBox1.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // barBtnDrawing
            // 
            this.barBtnDrawing.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnDrawing.Caption = "Drawing";
            this.barBtnDrawing.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.create_new_16px;
            this.barBtnDrawing.Hint = "Drawing tool: While drawing, right-click removes the last vertex if any, double-c" +
    "lick ends drawing";
            this.barBtnDrawing.Id = 20;
            this.barBtnDrawing.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.create_new;
            this.barBtnDrawing.Name = "barBtnDrawing";
            // 
            // barBtnDelete
            // 
            this.barBtnDelete.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnDelete.Caption = "Delete";
            this.barBtnDelete.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.delete_16px_2;
            this.barBtnDelete.Hint = "Delete target";
            this.barBtnDelete.Id = 22;
            this.barBtnDelete.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.delete;
            this.barBtnDelete.Name = "barBtnDelete";
            // 
            // barBtnEdit
            // 
            this.barBtnEdit.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnEdit.Caption = "Edit";
            this.barBtnEdit.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.edit_16px;
            this.barBtnEdit.Hint = "Editing tool: While editing, left-click on an edge to add vertex, double left-cli" +
    "ck on vertex deletes vertex, right-click outside features ends edit mode";
            this.barBtnEdit.Id = 23;
            this.barBtnEdit.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.edit;
            this.barBtnEdit.Name = "barBtnEdit";
            // 
            // barBtnSplit
            // 
            this.barBtnSplit.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnSplit.Caption = "Split";
            this.barBtnSplit.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.split_16px;
            this.barBtnSplit.Hint = "Split target";
            this.barBtnSplit.Id = 24;
            this.barBtnSplit.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.split;
            this.barBtnSplit.Name = "barBtnSplit";
            // 
            // barBtnAppendCatchment
            // 
            this.barBtnAppendCatchment.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnAppendCatchment.Caption = "Append catchment";
            this.barBtnAppendCatchment.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.query_outer_join_left_filled_16px;
            this.barBtnAppendCatchment.Hint = "Append catchment";
            this.barBtnAppendCatchment.Id = 25;
            this.barBtnAppendCatchment.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.Append_join;
            this.barBtnAppendCatchment.Name = "barBtnAppendCatchment";
            // 
            // barBtnConnectLoadPoint
            // 
            this.barBtnConnectLoadPoint.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnConnectLoadPoint.Caption = "Connect load point";
            this.barBtnConnectLoadPoint.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.connection_16px;
            this.barBtnConnectLoadPoint.Hint = "Connect load point to nerwork";
            this.barBtnConnectLoadPoint.Id = 26;
            this.barBtnConnectLoadPoint.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.connection;
            this.barBtnConnectLoadPoint.Name = "barBtnConnectLoadPoint";
            // 
            // barBtnConnectStation
            // 
            this.barBtnConnectStation.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnConnectStation.Caption = "Connect station";
            this.barBtnConnectStation.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.connection_16px;
            this.barBtnConnectStation.Hint = "Connect station to network";
            this.barBtnConnectStation.Id = 27;
            this.barBtnConnectStation.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.connection;
            this.barBtnConnectStation.Name = "barBtnConnectStation";
            // 
            // barBtnConnectDemAlloc
            // 
            this.barBtnConnectDemAlloc.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnConnectDemAlloc.Caption = "Connect demand allocation";
            this.barBtnConnectDemAlloc.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.connection_16px;
            this.barBtnConnectDemAlloc.Hint = "Connect demand allocation to nerwork";
            this.barBtnConnectDemAlloc.Id = 32;
            this.barBtnConnectDemAlloc.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.connection;
            this.barBtnConnectDemAlloc.Name = "barBtnConnectDemAlloc";
            // 
            // barBtnChangeElemType
            // 
            this.barBtnChangeElemType.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.barBtnChangeElemType.Caption = "Change type";
            this.barBtnChangeElemType.Hint = "Change element type";
            this.barBtnChangeElemType.Id = 28;
            this.barBtnChangeElemType.Name = "barBtnChangeElemType";
            // 
            // mapBarLookup
            // 
            this.mapBarLookup.BarName = "Quick lookup";
            this.mapBarLookup.DockCol = 3;
            this.mapBarLookup.DockRow = 0;
            this.mapBarLookup.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.mapBarLookup.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.barEditItemLookupDbLayer),
            new DevExpress.XtraBars.LinkPersistInfo(this.barEditItemLookup)});
            this.mapBarLookup.Text = "Quick Search";
            // 
            // barEditItemLookupDbLayer
            // 
            this.barEditItemLookupDbLayer.Caption = "Search layers";
            this.barEditItemLookupDbLayer.Edit = this.repositoryItemComboBox2;
            this.barEditItemLookupDbLayer.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.layers_16px;
            this.barEditItemLookupDbLayer.Id = 34;
            this.barEditItemLookupDbLayer.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.layers;
            this.barEditItemLookupDbLayer.Name = "barEditItemLookupDbLayer";
            this.barEditItemLookupDbLayer.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.barEditItemLookupDbLayer.Width = 100;
            // 
            // repositoryItemComboBox2
            // 
            this.repositoryItemComboBox2.AutoHeight = false;
            this.repositoryItemComboBox2.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemComboBox2.Name = "repositoryItemComboBox2";
            this.repositoryItemComboBox2.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            // 
            // barEditItemLookup
            // 
            this.barEditItemLookup.Caption = "Lookup";
            this.barEditItemLookup.Edit = this.repositoryItemPopupContainerEdit1;
            this.barEditItemLookup.Glyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.search_16px;
            this.barEditItemLookup.Id = 39;
            this.barEditItemLookup.LargeGlyph = global::LANNOLOR.Welrilio.MapView.Properties.Resources.search_32px;
            this.barEditItemLookup.Name = "barEditItemLookup";
            this.barEditItemLookup.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.barEditItemLookup.Width = 90;
            // 
            // repositoryItemPopupContainerEdit1
            // 
            this.repositoryItemPopupContainerEdit1.AutoHeight = false;
            this.repositoryItemPopupContainerEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemPopupContainerEdit1.Name = "repositoryItemPopupContainerEdit1";
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Size = new System.Drawing.Size(1482, 31);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 388);
            this.barDockControlBottom.Size = new System.Drawing.Size(1482, 0);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 31);
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 357);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(1482, 31);
            this.barDockControlRight.Size = new System.Drawing.Size(0, 357);
            // 
            // repositoryItemComboBox3
            // 
            this.repositoryItemComboBox3.AutoHeight = false;
            this.repositoryItemComboBox3.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.repositoryItemComboBox3.Name = "repositoryItemComboBox3";
            // 
            // MapView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelMap);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "MapView";
            this.Size = new System.Drawing.Size(1482, 388);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.panelMap.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mapBarManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemPopupContainerEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemComboBox3)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private global::ThinkGeo.MapSuite.DesktopEdition.WinformsMap _winformsMap;
        private System.Windows.Forms.Label labelMapInit;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel toolStripLocation;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;
        private System.Windows.Forms.Panel panelMap;
        private DevExpress.XtraBars.BarManager mapBarManager;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraBars.BarButtonItem barBtnPan;
        private DevExpress.XtraBars.BarButtonItem barBtnZoomIn;
        private DevExpress.XtraBars.BarButtonItem barBtnToPrevious;
        private DevExpress.XtraBars.BarButtonItem barBtnToNext;
        private DevExpress.XtraBars.BarButtonItem barBtnFullExtent;
        private DevExpress.XtraBars.BarButtonItem barBtnZoomToSelection;
        private DevExpress.XtraBars.BarButtonItem barBtnPanToSelection;
        private DevExpress.XtraBars.BarButtonItem barBtnGoTo;
        private DevExpress.XtraBars.BarButtonItem barBtnSelectionManager;
        private DevExpress.XtraBars.BarButtonItem barBtnSelectByClick;
        private DevExpress.XtraBars.BarButtonItem barBtnSelectByRect;
        private DevExpress.XtraBars.BarButtonItem barBtnSelectByPolygon;
        private DevExpress.XtraBars.BarButtonItem barBtnClearSelection;
        private DevExpress.XtraBars.BarButtonItem barBtnInvertSelection;
        private DevExpress.XtraBars.BarButtonItem barBtnMoveSelection;
        private DevExpress.XtraBars.BarButtonItem barBtnDeleteSelection;
        private DevExpress.XtraBars.BarButtonItem barBtnFlipSelectedLinks;
        private DevExpress.XtraBars.BarButtonItem barBtnUnionSelection;
        private DevExpress.XtraBars.BarButtonItem barBtnConnectSelectedLoadPoints;
        private DevExpress.XtraBars.BarEditItem barEditLayersToEdit;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox1;
        private DevExpress.XtraBars.BarButtonItem barBtnDrawing;
        private DevExpress.XtraBars.BarButtonItem barBtnDelete;
        private DevExpress.XtraBars.BarButtonItem barBtnEdit;
        private DevExpress.XtraBars.BarButtonItem barBtnSplit;
        private DevExpress.XtraBars.BarButtonItem barBtnAppendCatchment;
        private DevExpress.XtraBars.BarButtonItem barBtnConnectLoadPoint;
        private DevExpress.XtraBars.BarButtonItem barBtnConnectStation;
        private DevExpress.XtraBars.BarButtonItem barBtnChangeElemType;
        private DevExpress.XtraBars.BarButtonItem barBtnSetFlag;
        private DevExpress.XtraBars.BarButtonItem barBtnRepair;
        private DevExpress.XtraBars.BarButtonItem barBtnOpenCloaseElement;
        private DevExpress.XtraBars.Bar mapBarSelection;
        private DevExpress.XtraBars.Bar mapBarLayerEditing;
        private DevExpress.XtraBars.Bar mapBarGeneral;
        private DevExpress.XtraBars.BarButtonItem barButtonItem1;
        private DevExpress.XtraBars.Bar mapBarLookup;
        private DevExpress.XtraBars.BarEditItem barEditItemLookupDbLayer;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox2;
        private DevExpress.XtraEditors.Repository.RepositoryItemComboBox repositoryItemComboBox3;
        private DevExpress.XtraBars.BarEditItem barEditItemLookup;
        private DevExpress.XtraEditors.Repository.RepositoryItemPopupContainerEdit repositoryItemPopupContainerEdit1;
        private DevExpress.XtraBars.BarButtonItem barBtnZoomOut;
        private DevExpress.XtraBars.BarButtonItem barBtnConnectDemAlloc;
        private DevExpress.XtraBars.BarButtonItem barBtnIdentify;

    }
}
