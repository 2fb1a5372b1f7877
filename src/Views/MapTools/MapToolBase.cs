/*
 * Base for map tools. Its static members are one copy shared by every tool: the presenter, the map
 * control, the flooding service, the single current tool and the saved pan settings. Each instance
 * keeps its own set of bound UI controls. InitializeStatics must run before any tool is used,
 * because the map helpers and the activation code read MapCtrl and MapPresenter. Tools are wired
 * up by Initialize, then AddingToolControl, then BindingUIControlsEvent. Only one tool is current
 * at a time: OnActivated disables the previous tool, and TargetLayerAttaching disables, retargets
 * and reactivates the current one when its layer changes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using LANNOLOR.Welrilio.Flooding.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using DevExpress.XtraBars;
using Microsoft.Practices.CompositeUI.UIElements;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.MapView.Views.Overlays;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using LANNOLOR.Flooding.Interface.DataModule;
using LANNOLOR.Welrilio.MapView.Properties;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal abstract class MapToolBase
    {
        /// Belonging model. All to initiate it as 0
        protected virtual MUModelOption[] BelongingModels
        {
            // Returning All makes the tool valid for every model in ValidForActiveModel. Overrides
            // can narrow the list.
            get { return new[]{MUModelOption.All}; }
        }
        /// Is a shared UI item? For the LANNOLOR.Welrilio.MapView module to support, it has to be false, whereas some other modules, LANNOLOR.MHydro, set it to true.
        protected virtual bool IsSharedUIItem
        {
            get { return false; }
        }
        public abstract MapToolType ToolType { get; }

        #region Shared (by some tools) static members only for basis tools
        /// <summary>
        /// Set by InitializeStatics and shared by every tool instance.
        /// </summary>
        protected static MapViewPresenter MapPresenter;
        protected static WinformsMap MapCtrl;
        protected static IFloodingService floodingService;
        /// <summary>
        /// May be null. InitializeStatics only subscribes to the service when it was found.
        /// </summary>
        public static IFloodingService FloodingService
        {
            get { return floodingService; }
        }
        /// <summary>
        /// Built up with += in InitializeStatics. With several handlers attached, a call returns
        /// the result of the last one.
        /// </summary>
        protected static Func<string, Views.FeatureLayers.SqlFeatureLayerEx> GetDbTargetLayer;
        /// <summary>
        /// The single active tool across all instances; null when no tool is active.
        /// </summary>
        protected static MapToolBase CurrentTool;
        /// <summary>
        /// Saved by the Shift KeyDown handler and put back on Shift KeyUp.
        /// </summary>
        protected static TrackMode OldTrackMode;
        protected static MapPanMode OldPanMode;
        protected static Cursor OldCursor;
        protected static Cursor Pan;

        public static void InitializeStatics(MapViewPresenter mapViewPresenter, WinformsMap map)
        {
            MapPresenter = mapViewPresenter;
            MapCtrl = map;
            GetDbTargetLayer += MapUtility.ActiveModel.GetDbTargetLayer;
            floodingService = mapViewPresenter.WorkItem.Services.Get<IFloodingService>();
            if (floodingService != null)
            {
                // Removing before adding keeps the static handler attached only once, even if
                // InitializeStatics runs again.
                floodingService.FloodingDataReady -= MapToolFloodingBase.OnFloodingDataReady;
                floodingService.FloodingDataReady += MapToolFloodingBase.OnFloodingDataReady;
            }
            // Hand cursor with its hotspot at pixel (3, 3), shown while panning with Shift held.
            Pan = MapUtils.CreateCursor(Resources.whole_hand_16px, 3, 3);
        }

        internal static int MapHeight
        {
            get { return MapCtrl.Height; }
        }

        internal static int MapWidth
        {
            get { return MapCtrl.Width; }
        }

        internal static GeographyUnit MapUnit
        {
            get { return MapCtrl.MapUnit; }
            set { MapCtrl.MapUnit = value; }
        }

        internal static void MapRefresh(Overlay overlay = null)
        {
            if (overlay == null) MapCtrl.Refresh();
            else MapCtrl.Refresh(overlay);
        }

        internal static void MapRefresh(params Overlay[] overlays)
        {
            MapCtrl.Refresh(overlays);
        }

        internal static void MapCenterAt(PointShape centerPoint)
        {
            MapCtrl.CenterAt(centerPoint);
        }

        internal static RectangleShape MapCurrentExtent
        {
            get { return MapCtrl.CurrentExtent; }
        }

        internal static object MapBitmap
        {
            // The image is taken at the control's current size.
            get { return MapCtrl.GetBitmap(MapCtrl.Width, MapCtrl.Height); }
        }

        internal static TrackInteractiveOverlay TrackOverlay
        {
            get { return MapCtrl.TrackOverlay; }
        }

        internal static GeoCollection<Overlay> Overlays
        {
            get { return MapCtrl.Overlays; }
        }

        internal static AdornmentOverlay AdornmentOverlay
        {
            get { return MapCtrl.AdornmentOverlay; }
        }

        /// Gets the map's interactive overlays.
        /// The map's interactive overlays.
        internal static GeoCollection<InteractiveOverlay> InteractiveOverlays
        {
            get { return MapCtrl.InteractiveOverlays; }
        }
        internal static void SetMapCurrentExtent(RectangleShape extent, bool refresh = false)
        {
            // A null extent leaves the map as it is and skips the refresh, even when refresh is
            // true.
            if (extent == null) return;
            // The scale depends on the control's width, so at width 0 the extent is applied
            // without fitting.
            if (MapCtrl.Width > 0)
            {
                // This widens the extent until its scale sits above MinimumScale by at least the
                // tolerance, or until widening no longer raises the scale, as for a zero-size
                // extent.
                double scale;
                while ((scale = ExtentHelper.GetScale(extent, MapCtrl.Width, MapCtrl.MapUnit)) - MapCtrl.MinimumScale < WelrilioExtentInteractiveOverlay.ToleranceValue)
                {
                    extent.ScaleUp(5);
                    if (ExtentHelper.GetScale(extent, MapCtrl.Width, MapCtrl.MapUnit) <= scale) break;
                }
                // The mirror step: the extent shrinks until its scale sits at least the tolerance
                // below MaximumScale.
                while (MapCtrl.MaximumScale - ExtentHelper.GetScale(extent, MapCtrl.Width, MapCtrl.MapUnit) < WelrilioExtentInteractiveOverlay.ToleranceValue)
                {
                    extent.ScaleDown(5);
                }
            }
            // The extent applied is the fitted one, and the refresh flag decides whether it is
            // drawn now.
            MapCtrl.CurrentExtent = extent;
            if (refresh) MapRefresh();
        }

        /// <summary>
        /// Both the track and edit overlays are cast to snapping types, so the cast throws if the
        /// map uses any other overlay types.
        /// </summary>
        public static void SetMapSnappingTolerance(double tolerance)
        {
            ((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).Tolerance = tolerance;
            ((SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay).Tolerance = tolerance;
        }

        public static void EnableMapSnapping(bool enable)
        {
            ((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).SnappingEnabled = enable;
            ((SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay).SnappingEnabled = enable;
        }

        /// <summary>
        /// Sets the unit of both snapping overlays; other units change nothing.
        /// </summary>
        public static void SetMapSnappingToleranceType(ToleranceUnit type)
        {
            switch (type)
            {
                case ToleranceUnit.Pixel:
                    ((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).ToleranceType = ToleranceCoordinates.Screen;
                    ((SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay).ToleranceType = ToleranceCoordinates.Screen;
                    break;
                // In this branch, world tolerance is always measured in meters.
                case ToleranceUnit.Meter:
                    ((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).ToleranceType = ToleranceCoordinates.World;
                    ((SnapToLayerTrackInteractiveOverlay)MapCtrl.TrackOverlay).ToleranceUnit = DistanceUnit.Meter;
                    ((SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay).ToleranceType = ToleranceCoordinates.World;
                    ((SnapToLayerEditInteractiveOverlay)MapCtrl.EditOverlay).ToleranceUnit = DistanceUnit.Meter;
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Whenever toolUI is enabled/disabled, this method is called to update some specific status of the object.
        /// Called by location changed in MapToolManager.
        /// </summary>
        public virtual void Initialize()
        {
            BindingControls = new HashSet<Component>(); //Do not put it in the constructor, as it should be renewed when setup/reloaded.
        }

        protected virtual void SetToolCursor(bool bSet)
        {
            // The base tool always shows the default cursor and ignores bSet. Override this to
            // show a tool's own cursor.
            MapCtrl.Cursor = Cursors.Default;
        }

        protected virtual bool IsEnable()
        {
            // A tool is usable only after the statics are set up, a data source is loaded and the
            // active model matches.
            return MapPresenter != null && MapPresenter.DataSource != null && ValidForActiveModel();
        }

        protected bool ValidForActiveModel()
        {
            // For example, a tool that lists only model X is valid when the active model is X or
            // All, and invalid for any other model.
            return MapUtility.ActiveModel.Model == MUModelOption.All
                   || BelongingModels.Contains(MUModelOption.All)
                   || BelongingModels.Contains(MapUtility.ActiveModel.Model);
        }

        protected virtual void OnClicked()
        {
            // Clicking the active tool's button turns it off; clicking another tool's button
            // switches to that tool.
            if (CurrentTool == this)
            {
                OnDisabled();
            }
            else
                OnActivated();
        }

        public bool IsActived
        {
            get { return this == CurrentTool; }
        }
        /// <summary>
        /// Unlike OnClicked, this always activates and never toggles the tool off.
        /// </summary>
        public void Activate()
        {
            OnActivated();
        }

        protected virtual bool OnActivated()
        {
            // Disabling the previous tool first unhooks its key handlers and unchecks its buttons,
            // so only one tool stays active.
            if (CurrentTool != null)
            {
                CurrentTool.OnDisabled();
            }
            CurrentTool = this;


            UpdateButtonsCheck(true);
            // Removing before adding keeps a single subscription per handler, even if the tool is
            // activated again while it is already active.
            MapCtrl.KeyDown -= MapHook_KeyDown;
            MapCtrl.KeyDown += MapHook_KeyDown;
            MapCtrl.KeyUp -= MapHook_KeyUp;
            MapCtrl.KeyUp += MapHook_KeyUp;
            return true;
        }

        protected virtual void OnDisabled()
        {
            MapCtrl.KeyDown -= MapHook_KeyDown;
            MapCtrl.KeyUp -= MapHook_KeyUp;
            UpdateButtonsCheck(false);
            // Clears the shared slot only if this tool holds it.
            if (this == CurrentTool) CurrentTool = null;
            // Disabling a tool always brings back the map's default context menu.
            MapPresenter.View.EnableDefaultContextMenu(true);
        }

        /// <summary>
        /// Holding Shift pans temporarily. The track mode, pan mode and cursor are saved so KeyUp can
        /// restore them, and KeyDown is unhooked so key auto-repeat does not overwrite the saved values.
        /// </summary>
        protected virtual void MapHook_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ShiftKey)
            {
                OldTrackMode = MapCtrl.TrackOverlay.TrackMode;
                MapCtrl.TrackOverlay.TrackMode = TrackMode.None;
                OldCursor = MapCtrl.Cursor;
                MapCtrl.Cursor = Pan;
                OldPanMode = MapCtrl.ExtentOverlay.PanMode;
                MapCtrl.ExtentOverlay.PanMode = MapPanMode.Grabbing;
                MapCtrl.KeyDown -= MapHook_KeyDown;
            }
            // Ctrl also unhooks KeyDown until Ctrl is released, so a Shift press while Ctrl is
            // held does not start panning.
            if (e.KeyCode == Keys.ControlKey)
            {
                MapCtrl.KeyDown -= MapHook_KeyDown;
            }
        }

        protected virtual void MapHook_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ShiftKey)
            {
                // SetToolCursor runs before OldCursor is put back, so the saved cursor is the one
                // left showing.
                SetToolCursor(false);
                MapCtrl.ExtentOverlay.PanMode = OldPanMode;
                MapCtrl.TrackOverlay.TrackMode = OldTrackMode;
                MapCtrl.Cursor = OldCursor;
                MapCtrl.KeyDown -= MapHook_KeyDown;
                MapCtrl.KeyDown += MapHook_KeyDown;//为了避免按下shift+ctrl时，不能再按ctrl了
            }
            if (e.KeyCode == Keys.ControlKey)
            {
                MapCtrl.KeyDown -= MapHook_KeyDown;
                MapCtrl.KeyDown += MapHook_KeyDown;
            }
        }

        /// Update the binding control status and visibility
        internal void UpdateControlsStatus()
        {
            // A tool not meant for the active model hides its controls, unless they are shared UI
            // items, in which case their visibility is left alone. Either way the method returns
            // here.
            if (!ValidForActiveModel())
            {
                if (!IsSharedUIItem)
                {
                    foreach (var item in BindingControls)
                    {
                        if (item is ToolStripItem) (item as ToolStripItem).Visible = false;
                        else if (item is BarItem) (item as BarItem).Visibility = BarItemVisibility.Never;
                    }
                }
                return;
            }

            // For a valid tool, every bound control is shown, and Enabled follows IsEnable, which
            // is checked again for each control.
            foreach (var item in BindingControls)
            {
                if (item is ToolStripItem)
                {
                    (item as ToolStripItem).Visible = true;
                    (item as ToolStripItem).Enabled = IsEnable();
                }
                else if (item is BarItem)
                {
                    (item as BarItem).Visibility = BarItemVisibility.Always;
                    (item as BarItem).Enabled = IsEnable();
                }
            }
        }

        protected void UpdateButtonsCheck(bool check)
        {
            foreach (var item in BindingControls)
            {
                // Only toggle-style buttons have a checked state; other control types are skipped.
                if (item is ToolStripButton) (item as ToolStripButton).Checked = check;
                else if (item is BarButtonItem) (item as BarButtonItem).Down = check;
            }
        }

        /// <summary>
        /// Created again by Initialize, so AddingToolControl and the binding methods throw on null
        /// until Initialize has run.
        /// </summary>
        protected ISet<Component> BindingControls;
        internal virtual void AddingToolControl(Component control)
        {
            BindingControls.Add(control);
        }

        internal void BindingUIControlsEvent()
        {
            // Handlers are removed first so that rebinding does not subscribe MapToolBase_Click
            // twice.
            ClearUIControlsBound();
            // Controls of a tool that is invalid for the active model stay unbound.
            if (ValidForActiveModel())
            {
                foreach (var item in BindingControls)
                {
                    BindingControlEvent(item);
                }
            }
        }

        /// <summary>
        /// Only toolbar and bar buttons get a click handler; other control types need an override.
        /// </summary>
        internal virtual void BindingControlEvent(Component control)
        {
            if (control is ToolStripButton)
            {
                (control as ToolStripButton).Click += MapToolBase_Click;
            }
            else if (control is BarButtonItem)
            {
                (control as BarButtonItem).ItemClick += MapToolBase_Click;
            }
        }

        internal void ClearUIControlsBound()
        {
            foreach (var item in BindingControls)
            {
                ClearControlBound(item);
            }
        }

        internal virtual void ClearControlBound(Component control)
        {
            if (control is ToolStripButton)
            {
                (control as ToolStripButton).Click -= MapToolBase_Click;
            }
            else if (control is BarButtonItem)
            {
                (control as BarButtonItem).ItemClick -= MapToolBase_Click;
            }
        }

        private void MapToolBase_Click(object sender, EventArgs e)
        {
            OnClicked();
        }

        /// <summary>
        /// Empty in the base. Tools that take a target layer override it.
        /// </summary>
        protected virtual void SetupTarget(string layerName)
        {

        }

        internal void TargetLayerAttaching(string layerConfiguration)
        {
            // The active tool is taken down and retargeted, and it comes back up only if IsEnable
            // still allows it; otherwise it stays off and CurrentTool stays null.
            if (CurrentTool == this)
            {
                OnDisabled();
                if (ValidForActiveModel())
                {
                    SetupTarget(layerConfiguration);
                }
                if (IsEnable()) OnActivated(); //layer generally couldn't be null. There is a special case to judge on querying tool.
            }
            else if (ValidForActiveModel())
            {
                SetupTarget(layerConfiguration);
            }
            // Runs in every case, so visibility and enabled state follow the new target.
            UpdateControlsStatus();
        }

        internal static void ActivateCurrentTool()
        {
            if (CurrentTool != null)
            {
                // With the base OnActivated, this disables the current tool first (it is still
                // CurrentTool), then takes the slot back, rehooks the keys and checks its buttons
                // again.
                CurrentTool.OnActivated();
            }
        }

        internal static void DisableCurrentTool()
        {
            if (CurrentTool != null)
            {
                // With the base OnDisabled, this leaves CurrentTool null.
                CurrentTool.OnDisabled();
            }
        }

        internal virtual void SelectionLayerChanged(object sender, EventArgs e)
        {
            UpdateControlsStatus();
        }

        internal static bool IsCurrentToolEditing()
        {
            // Editing means the current tool derives from one of the two layer-interactive bases.
            // A null CurrentTool gives false.
            return CurrentTool is MapToolDbLayerInteractiveBase || CurrentTool is MapToolInMemLayerInteractiveBase;
        }
    }

    /// <summary>
    /// Tools built on this class are driven by their own controls' events rather than button
    /// clicks. An override that calls base.BindingControlEvent ends up here and binds nothing.
    /// </summary>
    internal abstract class MapToolNoClickBase : MapToolBase
    {
        /// Binding handle for control event. Do nothing in terms of MapToolNoClickBase.
        internal override void BindingControlEvent(Component control)
        {            
        }
    }
}
