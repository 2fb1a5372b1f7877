using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using System;
using System.Windows.Forms;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    /// <summary>
    /// The tool to pick up an invalid item.
    /// </summary>
    /// <summary xml:lang="zh-cn">
    /// 选择非法的对象。
    /// </summary>
    /// \ingroup MapViewTools
    internal class MapToolPickupInvalidItem : MapToolBase
    {
        #region public properties

        /// <summary>
        /// Gets the registration name of the map tool.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This is used to uniquely identify the tool, e.g when it gets invoked by a menu item.
        /// </para>
        /// </remarks>
        /// <summary xml:lang="zh-cn">
        /// 获取工具的注册名。
        /// </summary>
        public override MapToolType ToolType
        {
            get { return MapToolType.PickupInvalidItem; }
        }
        #endregion
        #region public methods
        /// <summary>
        /// Initializes this tool.
        /// </summary>
        /// <summary xml:lang="zh-cn">
        /// 初始化该工具。
        /// </summary>
        public override void Initialize()
        {
            // Subscribed once here rather than on activation, so the tool's enabled state keeps
            // following the validation items even while another tool is active.
            MapPresenter.MapViewValidation.ValidationItemsChanged += ValidationItemsChanged;
            base.Initialize();
        }

        #endregion
        #region protected method
        /// <summary>
        /// Called when this tool is activated.
        /// </summary>
        /// <returns>Returns <see langword="false"/> when failed; otherwise, <see langword="true"/>.</returns>
        /// <summary xml:lang="zh-cn">
        /// 工具激活时被调用。
        /// </summary>
        /// <returns>
        /// 当操作失败时为 <see langword="false"/>；否则为 <see langword="true"/>。
        /// </returns>
        protected override bool OnActivated()
        {
            if (!base.OnActivated())
            {
                return false;
            }
            // Removing before adding keeps exactly one subscription when the tool is activated
            // again without being disabled in between, so a click never opens the editor twice.
            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.MapClick += MapHook_MapClick;
            MapCtrl.MouseMove -= MapHook_MouseMove;
            MapCtrl.MouseMove += MapHook_MouseMove;
            return true;
        }
        /// <summary>
        /// Called when this tool is deactivated.
        /// </summary>
        /// <summary xml:lang="zh-cn">
        /// 工具失效时被调用。
        /// </summary>
        protected override void OnDisabled()
        {
            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.MouseMove -= MapHook_MouseMove;
            base.OnDisabled();
        }
        #endregion
        #region private methods
        /// <summary>
        /// Re-evaluates IsEnable whenever the validation items change, so the tool becomes
        /// unavailable once no invalid items remain.
        /// </summary>
        private void ValidationItemsChanged(object sender, EventArgs args)
        {
            UpdateControlsStatus();
        }

        /// <summary>
        /// The tool is usable only while validation items exist and the base conditions also hold.
        /// </summary>
        protected override bool IsEnable()
        {
            return MapPresenter.MapViewValidation.ValidationItemsExist() &&
                    base.IsEnable();
        }

        /// <summary>
        /// Occured when user click on map
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // The world location of the click is passed on; whether an item lies there is decided
            // by the validation component.
            MapPresenter.MapViewValidation.OpenEditorAtValidationItemClicked(e.WorldLocation);
        }

        protected override void SetToolCursor(bool bSet)
        {
            MapCtrl.Cursor = bSet ? Cursors.Hand : Cursors.Default;
        }

        /// <summary>
        /// Occurs when the mouse cursor is moving over a feature
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void MapHook_MouseMove(object sender, MouseEventArgs e)
        {
            // Screen pixels are converted to world coordinates using the current extent and the
            // control size, so the result changes whenever the map is panned, zoomed or resized.
            var mousePt = ExtentHelper.ToWorldCoordinate(MapCtrl.CurrentExtent, e.X, e.Y, MapCtrl.Width, MapCtrl.Height);
            var item = MapPresenter.MapViewValidation.PickupInvalidItemAndShowText(mousePt);
            // A null item and an item with an empty MUID both count as nothing under the cursor,
            // giving the default cursor.
            var itemMuid = item == null ? string.Empty : item.MUID;
            SetToolCursor(!string.IsNullOrEmpty(itemMuid));
        }

        #endregion
    }
}
