/*
 * Shared base for selection-editing tools. Activation is refused with a warning while the data
 * tables are read-only; otherwise it defers to the base activation and then turns off the map's
 * default context menu. Escape and Return are routed to the subclass's cancel and commit hooks.
 */
using System.Windows.Forms;
using ThinkGeo.MapSuite.Core;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    abstract class MapToolEditingSelectionBase : MapToolSelectionRelatedBase
    {
        protected Feature EditingFeature;

        protected abstract void CommitEditing();

        protected abstract void CancelEditing();

        protected override bool OnActivated()
        {
            if (MapPresenter.DataTables.IsReadOnly)
            {
                MessageBox.Show("Can't perform the operation while data tables validation is on going in background.\r\nPlease wait a few seconds and try it again.",
                                "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            if (!base.OnActivated()) return false;

            MapPresenter.View.EnableDefaultContextMenu(false);

            return true;
        }

        /// <summary>
        /// The key is still passed to the base handler after cancel or commit, so base key handling
        /// runs for Escape and Return as well.
        /// </summary>
        protected override void MapHook_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                CancelEditing();
            }
            else if (e.KeyCode == Keys.Return)
            {
                CommitEditing();
            }
            base.MapHook_KeyDown(sender, e);
        }
    }
}
