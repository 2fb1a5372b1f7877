/*
 * Base for editing tools on a database layer: Escape cancels and Return commits the edit through
 * abstract methods, and the key is then passed on to the base handling.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    using System.Windows.Forms;

    /// <summary>
    /// Base class for all map editing tools
    /// </summary>
    internal abstract class MapToolEditBase : MapToolDbLayerInteractiveBase
    {
        #region Implement side effect method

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

            // Runs after cancel or commit, so Shift tracking and base key logic still apply to
            // every key.
            base.MapHook_KeyDown(sender, e);
        }

        #endregion

        #region Abstract methods

        protected abstract void CancelEditing();
        protected abstract void CommitEditing();
        #endregion
    }
}
