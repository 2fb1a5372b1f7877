/*
 * Offers a right-click menu that changes the type of the map element under the cursor in the node
 * table or one of the link-like tables. A right map click on a snapped element builds the menu for
 * the current table, remembers the element's muid and shows the menu. Picking an item runs
 * OnChangeElementType, which either rewrites the node's TypeNo in place or moves a link-like
 * element into another table by inserting a copy there and deleting the original. The database
 * change happens from the menu, so UpdateDataBase contributes nothing.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    using LANNOLOR.Welrilio.DataModule.Interface.DataType;
    using LANNOLOR.Welrilio.DataModule.Interface.Services;
    using LANNOLOR.Welrilio.MapView.Interface;
    using LANNOLOR.Welrilio.MapView.Views.Overlays;
    using LANNOLOR.Welrilio.Navigator.Interface;
    using LANNOLOR.Welrilio.SharedComponents;

    using ThinkGeo.MapSuite.Core;
    using ThinkGeo.MapSuite.DesktopEdition;

    /// <summary>
    /// The map tool change element type.
    /// </summary>
    internal class MapToolChangeElementType : MapToolDbLayerInteractiveBase
    {
        /// <summary>
        /// Gets tool type
        /// </summary>
        public override MapToolType ToolType
        {
            get { return MapToolType.ChangeElementType; }
        }

        /// <summary>
        /// Gets <see cref="BelongingModels" />
        /// </summary>
        protected override MUModelOption[] BelongingModels
        {
            get { return new[] { MUModelOption.MU }; }
        }

        /// <summary>
        /// The change element type context menu.
        /// </summary>
        protected System.Windows.Forms.ContextMenuStrip ChangeElementTypeContextMenu;

        /// <summary>
        /// The node manhole.
        /// </summary>
        protected System.Windows.Forms.ToolStripMenuItem NodeManhole;

        /// <summary>
        /// The node basin.
        /// </summary>
        protected System.Windows.Forms.ToolStripMenuItem NodeBasin;

        /// <summary>
        /// The node outlet.
        /// </summary>
        protected System.Windows.Forms.ToolStripMenuItem NodeOutlet;

        /// <summary>
        /// The node soak.
        /// </summary>
        protected System.Windows.Forms.ToolStripMenuItem NodeSoakAway;

        /// <summary>
        /// The link
        /// </summary>
        protected System.Windows.Forms.ToolStripMenuItem Link;

        /// <summary>
        /// The pump.
        /// </summary>
        protected System.Windows.Forms.ToolStripMenuItem Pump;

        /// <summary>
        /// The weir.
        /// </summary>
        protected System.Windows.Forms.ToolStripMenuItem Weir;

        /// <summary>
        /// The valve.
        /// </summary>
        protected System.Windows.Forms.ToolStripMenuItem Valve;

        /// <summary>
        /// The orifice.
        /// </summary>
        protected System.Windows.Forms.ToolStripMenuItem Orifice;

        /// <summary>
        /// The _snapped muid.
        /// </summary>
        private string _snappedMuid;

        #region Constructors

        /// <summary>
        /// The map tool change element type.
        /// </summary>
        public MapToolChangeElementType()
        {
            // The menu and all nine items are built once and reused. Each item's fourth argument
            // sets its Name, which is the key OnChangeElementType switches on. Each click handler
            // is attached only here, so adding an item to the menu again later does not add a
            // second handler.
            this.ChangeElementTypeContextMenu = new System.Windows.Forms.ContextMenuStrip();
            this.NodeManhole = new System.Windows.Forms.ToolStripMenuItem("To Manhole", null, this.OnChangeElementType, "Manhole");
            this.NodeBasin = new System.Windows.Forms.ToolStripMenuItem("To Basin", null, this.OnChangeElementType, "Basin");
            this.NodeOutlet = new System.Windows.Forms.ToolStripMenuItem("To Outlet", null, this.OnChangeElementType, "Outlet");
            this.NodeSoakAway = new System.Windows.Forms.ToolStripMenuItem("To Soakaway", null, this.OnChangeElementType, "Soakaway");
            this.Link = new ToolStripMenuItem("To Link", null, this.OnChangeElementType, "Link");
            this.Pump = new System.Windows.Forms.ToolStripMenuItem("To Pump", null, this.OnChangeElementType, "Pump");
            this.Weir = new System.Windows.Forms.ToolStripMenuItem("To Weir", null, this.OnChangeElementType, "Weir");
            this.Valve = new System.Windows.Forms.ToolStripMenuItem("To Valve", null, this.OnChangeElementType, "Valve");
            this.Orifice = new System.Windows.Forms.ToolStripMenuItem("To Orifice", null, this.OnChangeElementType, "Orifice");
        }

        #endregion

        #region base class override methods

        /// <summary>
        ///  Check whether this map tool is enable.
        /// </summary>
        /// <returns></returns>
        protected override bool IsEnable()
        {
            // The tool applies only to the node table and the five link-like tables (link, pump,
            // weir, valve, orifice), the same six names MapHook_MapClick can build a menu for.
            return base.IsEnable() && (this.MuTable.TableName == "msm_Node" || this.MuTable.TableName == "msm_Link" || this.MuTable.TableName == "msm_Pump" || this.MuTable.TableName == "msm_Weir" || this.MuTable.TableName == "msm_Valve" || this.MuTable.TableName == "msm_Orifice");
        }

        /// <summary>
        /// The on activated.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        protected override bool OnActivated()
        {
            // If the base class refuses activation, no map handlers are attached.
            if (!base.OnActivated())
            {
                return false;
            }

            // Handlers are removed before they are added, so repeated activation does not open the
            // menu twice for one click.
            MapToolBase.MapCtrl.MapClick -= this.MapHook_MapClick;
            MapToolBase.MapCtrl.MapClick += this.MapHook_MapClick;
            MapToolBase.MapCtrl.MouseMove -= this.MapHook_MouseMove;
            MapToolBase.MapCtrl.MouseMove += this.MapHook_MouseMove;
            MapToolBase.MapPresenter.View.EnableDefaultContextMenu(false); // forbid showing the context menu defined in GIS

            return true;
        }

        /// <summary>
        /// The on disabled.
        /// </summary>
        protected override void OnDisabled()
        {
            // Removing the handlers stops right clicks from opening the menu once the tool is off.
            MapToolBase.MapCtrl.MapClick -= this.MapHook_MapClick;
            MapToolBase.MapCtrl.MouseMove -= this.MapHook_MouseMove;
            base.OnDisabled();
        }

        /// <summary>
        /// The tool writes its change from the context menu (OnChangeElementType), not from here.
        /// </summary>
        protected override IDBCommand UpdateDataBase(object shape)
        {
            return null;
        }

        /// <summary>
        /// The set tool cursor.
        /// </summary>
        /// <param name="bSet">
        /// The b set.
        /// </param>
        protected override void SetToolCursor(bool bSet)
        {
            // The hand cursor shows while the tool is set; MapHook_MapClick switches back to the
            // default cursor while the menu is open.
            MapToolBase.MapCtrl.Cursor = bSet ? Cursors.Hand : Cursors.Default;
        }

        #endregion

        /// <summary>
        /// The map hook_ map click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // Only a right click with an element currently snapped (a non-empty SnappingMuid)
            // opens the menu; all other clicks are ignored.
            if (e.MouseButton != MapMouseButton.Right || string.IsNullOrEmpty(this.SnappingMuid))
            {
                return;
            }

            // Items are cleared and refilled on every click because the choices depend on the
            // current table. The node table offers the four node kinds, and each link-like table
            // offers the other four link-like tables, never its own. Example: on msm_Weir the menu
            // holds Link, Pump, Valve and Orifice.
            this.ChangeElementTypeContextMenu.Items.Clear();
            switch (this.MuTable.TableName)
            {
                case "msm_Node":
                    this.ChangeElementTypeContextMenu.Items.Add(this.NodeManhole);
                    this.ChangeElementTypeContextMenu.Items.Add(this.NodeBasin);
                    this.ChangeElementTypeContextMenu.Items.Add(this.NodeOutlet);
                    this.ChangeElementTypeContextMenu.Items.Add(this.NodeSoakAway);
                    break;
                case "msm_Link":
                    this.ChangeElementTypeContextMenu.Items.Add(this.Pump);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Weir);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Valve);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Orifice);
                    break;
                case "msm_Pump":
                    this.ChangeElementTypeContextMenu.Items.Add(this.Link);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Weir);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Valve);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Orifice);
                    break;
                case "msm_Weir":
                    this.ChangeElementTypeContextMenu.Items.Add(this.Link);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Pump);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Valve);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Orifice);
                    break;
                case "msm_Valve":
                    this.ChangeElementTypeContextMenu.Items.Add(this.Link);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Pump);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Weir);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Orifice);
                    break;
                case "msm_Orifice":
                    this.ChangeElementTypeContextMenu.Items.Add(this.Link);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Pump);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Weir);
                    this.ChangeElementTypeContextMenu.Items.Add(this.Valve);
                    break;
                default:
                    // A table outside the six handled names raises InvalidDataException instead of
                    // showing an empty menu.
                    throw new InvalidDataException("The picked up element is not supported");
            }

            MapToolBase.MapCtrl.Cursor = Cursors.Default;
            // The muid is copied now because SnappingMuid can change as the mouse moves (MouseMove
            // is hooked). The menu action must act on the element that was right-clicked, even if
            // the cursor passes over another element before an item is chosen.
            this._snappedMuid = this.SnappingMuid;
            this.ChangeElementTypeContextMenu.Show(MapToolBase.MapCtrl, (int)e.ScreenX, (int)e.ScreenY);
        }

        /// <summary>
        /// The on change element type.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnChangeElementType(object sender, EventArgs e)
        {
            // Every sender wired to this handler is one of the nine menu items, so the cast holds
            // and the item's Name picks the action; a name not listed does nothing.
            var item = (ToolStripMenuItem)sender;
            switch (item.Name)
            {
                // Node kinds stay in the same row, and only the TypeNo column is rewritten:
                // Manhole to 1, Basin to 2, Outlet to 3 and Soakaway to 5.
                case "Manhole":
                    this.MuTable.SetValueByCommand(this._snappedMuid, "TypeNo", "1");
                    break;
                case "Basin":
                    this.MuTable.SetValueByCommand(this._snappedMuid, "TypeNo", "2");
                    break;
                case "Outlet":
                    this.MuTable.SetValueByCommand(this._snappedMuid, "TypeNo", "3");
                    break;
                case "Soakaway":
                    this.MuTable.SetValueByCommand(this._snappedMuid, "TypeNo", "5");
                    break;
                // Link-like kinds are kept in separate tables, so the element is moved to the
                // named table rather than edited in place.
                case "Link":
                    this.ConvertLinkBasedElement("msm_Link");
                    break;
                case "Pump":
                    this.ConvertLinkBasedElement("msm_Pump");
                    break;
                case "Weir":
                    this.ConvertLinkBasedElement("msm_Weir");
                    break;
                case "Valve":
                    this.ConvertLinkBasedElement("msm_Valve");
                    break;
                case "Orifice":
                    this.ConvertLinkBasedElement("msm_Orifice");
                    break;
            }
        }

        /// <summary>
        /// Convert a link-based element (link, pump, weir, valve and orifice) to another link-based element given by <paramref name="tableName"/>.
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <returns>Error message.</returns>
        private string ConvertLinkBasedElement(string tableName)
        {
            string errorMsg = null;
            // Only the two end node ids and the geometry are carried over to the new row; the
            // other columns of the source row are not passed to the insert.
            string fromNodeId = this.MuTable.GetString(this._snappedMuid, "_FromNodeID");
            string toNodeId = this.MuTable.GetString(this._snappedMuid, "_ToNodeID");
            // An empty id read from the source row is stored as null in the new row, not as an
            // empty string.
            if (fromNodeId == string.Empty)
            {
                fromNodeId = null;
            }

            if (toNodeId == string.Empty)
            {
                toNodeId = null;
            }

            // MuTable is cast to IMUGeomTable to read the element's geometry, so the current table
            // must implement that interface or the cast throws.
            var geom = ((IMUGeomTable)this.MuTable).GetGeometry(this._snappedMuid);
            // The insert into the target table and the delete from the current table both run
            // between BeginTransaction and EndTransaction on the shared DataTables.
            this.MuTable.DataTables.BeginTransaction();
            this.MuTable.DataTables[tableName].InsertByCommand(
                out errorMsg,
                geom,
                new System.Collections.Generic.Dictionary<string, object> { { "_FromNodeID", fromNodeId }, { "_ToNodeID", toNodeId } });
            // The original is deleted only when the insert reports no error, so a failed insert
            // leaves the element where it was. Example: converting a pump to a weir inserts a weir
            // with the pump's geometry and node ids, then deletes the pump.
            if (string.IsNullOrEmpty(errorMsg))
            {
                this.MuTable.DeleteByCommand(this._snappedMuid);
            }

            // EndTransaction runs whether or not the insert succeeded; the error text, null on
            // success, is returned.
            this.MuTable.DataTables.EndTransaction();
            return errorMsg;
        }
    }
}
