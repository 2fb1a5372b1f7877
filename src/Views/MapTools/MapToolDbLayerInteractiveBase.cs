/*
 * Base for map tools that work on the feature layer of one database table. SetupTarget turns a
 * layer name into a table name, then loads that table and its feature layer. IsEnable and
 * OnActivated refuse to run until a target layer exists. While the tool is active, each mouse move
 * converts the cursor to world coordinates and asks the table for the nearest MUID within a
 * selection distance. The result goes into SnappingMuid and sets the cursor, and holding Shift
 * pauses this tracking. SyncOperationFired publishes a table-to-MUIDs operation on the global
 * notification topic.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    using System.Windows.Forms;
    using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
    using LANNOLOR.Welrilio.MapView.Views.MapUtility;
    using ThinkGeo.MapSuite.DesktopEdition;
    using LANNOLOR.Welrilio.DataModule.Interface.Services;
    using LANNOLOR.Welrilio.Infrastructure.Interface;
    using Microsoft.Practices.CompositeUI.EventBroker;

    /// <summary>
    /// Base class for all map tools which needed interactived with mouse events 
    /// for target feature layer based on one specificed DbEditor table.
    /// </summary>
    /// <remarks>
    /// It will base on the concrete TreeView node, to find out its parameter
    /// "layerName" which specificed drawing on a particular DbEditor table + 
    /// a particular feature layer. Then get all corresponding updown stream 
    /// feature layers in the target table for interaction.
    /// </remarks>
    internal abstract class MapToolDbLayerInteractiveBase : MapToolBase
    {
        #region Members

        /// <summary>
        /// Static, so one value is shared by every derived tool rather than kept per instance.
        /// </summary>
        protected static TrackMode OldTrackMode;
        /// <summary>
        /// Set by SetupTarget and null when the layer name has no table, so MapHook_MouseMove
        /// relies on activation having been refused in that case.
        /// </summary>
        protected IMUTable MuTable;
        /// <summary>
        /// A null value here keeps the tool disabled and makes OnActivated return false.
        /// </summary>
        protected SqlFeatureLayerEx TargetDbLayer;

        #region MapTool members
        protected override bool IsEnable()
        {
            return TargetDbLayer != null && base.IsEnable();
        }
        #endregion

        /// <summary>
        /// MUID nearest to the cursor, refreshed on every tracked mouse move; null or empty when
        /// nothing lies within the selection distance.
        /// </summary>
        protected string SnappingMuid;
        
        #endregion

        protected abstract IDBCommand UpdateDataBase(object shape);
        
        /// <summary>
        /// The checks run before base.OnActivated, so a refused activation never reaches the base
        /// activation or hooks any handler.
        /// </summary>
        protected override bool OnActivated()
        {
            if (TargetDbLayer == null)
            {
                return false;
            }
            // While the data tables are read-only during background validation, the user is warned
            // and the tool stays inactive.
            if (MapPresenter.DataTables.IsReadOnly)
            {
                MessageBox.Show(
                    "Can't perform the operation while data tables validation is on going in background.\r\nPlease wait a few seconds and try it again.",
                    "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            
            if (!base.OnActivated())
            {
                return false;
            }
            
            // Removing before adding keeps the handler registered once, even if activation happens
            // repeatedly.
            MapCtrl.MouseMove -= MapHook_MouseMove;
            MapCtrl.MouseMove += MapHook_MouseMove;
            MapPresenter.View.EnableDefaultContextMenu(false);
            return true;
        }
        
        protected override void OnDisabled()
        {
            MapCtrl.MouseMove -= MapHook_MouseMove;
            base.OnDisabled();
        }

        protected override void MapHook_KeyDown(object sender, KeyEventArgs e)
        {
            // Holding Shift unhooks mouse tracking so SnappingMuid and the cursor stay frozen, and
            // MapHook_KeyUp hooks it again on release.
            if (e.KeyCode == Keys.ShiftKey)
            {
                MapCtrl.MouseMove -= MapHook_MouseMove;
            }

            base.MapHook_KeyDown(sender, e);
        }

        protected override void MapHook_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.ShiftKey)
            {
                MapCtrl.MouseMove += MapHook_MouseMove;
            }

            base.MapHook_KeyUp(sender, e);
        }

        protected void SyncOperationFired(string table, Welrilio.Infrastructure.Interface.Enum.DbViewOperation operation,
            System.Collections.Generic.List<string> muids)
        {
            try
            {
                // The payload is a one-entry dictionary mapping the table name to the affected
                // MUIDs, published at global scope.
                MapPresenter.WorkItem.EventTopics["DbViewOperationNotification"].Fire(MapPresenter.View,
                    new DbViewOpEventArgs(operation, new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>
                    {
                        { table, muids}
                    }),
                    null, PublicationScope.Global);
            }
            catch (EventTopicException et)
            {
                // The broker wraps handler failures, so the first inner exception is rethrown to
                // give callers the real error, and the wrapper is rethrown only when it holds
                // none.
                if (et.Exceptions.Count > 0)
                    throw et.Exceptions[0];
                throw;
            }
        }

        protected virtual void MapHook_MouseMove(object sender, MouseEventArgs e)
        {
            // Pixel position to map coordinates, using the current extent and the control's size.
            var ptMap = ThinkGeo.MapSuite.Core.ExtentHelper.ToWorldCoordinate(MapCtrl.CurrentExtent, e.X, e.Y, MapCtrl.Width, MapCtrl.Height);

            // Searches the whole table for the closest MUID within the radius from
            // MapUtils.SelectionDistance; the last argument is null.
            SnappingMuid = MuTable.GetNearestMUID(ptMap.X, ptMap.Y, MapUtils.SelectionDistance(MapCtrl, 6f), null);
            SetToolCursor(!string.IsNullOrEmpty(SnappingMuid));
        }
        
        protected override void SetupTarget(string layerName)
        {
            // Both are cleared first, so an empty or unmapped layer name leaves the tool with no
            // target and disabled.
            TargetDbLayer = null;
            MuTable = null;
            if (string.IsNullOrEmpty(layerName))
                return;
            // Only names present in MapLayerNameToDbTableName get a target; the mapped table name
            // selects both the data table and the feature layer.
            if (ActiveModel.MapLayerNameToDbTableName.ContainsKey(layerName))
            {
                var tableName = ActiveModel.MapLayerNameToDbTableName[layerName];
                MuTable = MapPresenter.DataTables[tableName];
                TargetDbLayer = GetDbTargetLayer(tableName);
            }
        }
    }
}
