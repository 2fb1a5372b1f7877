/*
 * Base for flooding selection tools. Activation hooks map clicks, and each click on a snapped
 * feature adds it to the selection layer. The selection is replaced unless Ctrl is held, and the
 * change is reported as EditSelectFeatures with objects from the derived class. Disabling clears
 * the selection layer and unhooks the click.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    using System.Windows.Forms;
    using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
    using ThinkGeo.MapSuite.Core;
    using ThinkGeo.MapSuite.DesktopEdition;
    using static LANNOLOR.Welrilio.MapView.Views.MapTools.MapToolSelectorBase;

    internal abstract class MapToolFloodingSelectionBase: MapToolFloodingBase
    {
        internal enum SelectionOption { NewSelection, AppendSelection, }
        
        /// <summary>
        /// Static, so the Ctrl state is shared by all selection tools; it starts as NewSelection,
        /// the enum's first value.
        /// </summary>
        protected static SelectionOption SelOption { get; set; }

        protected override bool OnActivated()
        {
            // Derived tools must set both in Initialize, or activation is refused before the base
            // runs.
            if (TargetOverlay == null || TargetLayer == null)
            { 
                return false;
            }

            if (!base.OnActivated())
            {
                return false;
            }

            // Select mode - hook to map click event
            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.MapClick += MapHook_MapClick;
            // Default cursor until SetToolCursor turns it into a hand while over a snappable
            // feature.
            MapCtrl.Cursor = Cursors.Default;

            return true;
        }

        protected override void OnDisabled()
        {
            // Selection highlights do not outlive the tool.
            GetSelectionLayer().InternalFeatures.Clear();
            MapCtrl.Refresh(MapSelectionOverlay);

            MapCtrl.MapClick -= MapHook_MapClick;

            base.OnDisabled();
        }

        protected override void SetToolCursor(bool bSet)
        {
            MapCtrl.Cursor = bSet ? Cursors.Hand : Cursors.Default;
        }

        protected override void MapHook_KeyDown(object sender, KeyEventArgs e)
        {
            // For selection tools, Use Control key to append selection
            if (e.KeyCode == Keys.ControlKey)
            {
                SelOption = SelectionOption.AppendSelection;
            }

            base.MapHook_KeyDown(sender, e);
        }

        protected override void MapHook_KeyUp(object sender, KeyEventArgs e)
        {
            // For selection tools, Use Control key to append selection
            if (e.KeyCode == Keys.ControlKey)
            {
                SelOption = SelectionOption.NewSelection;
            }

            base.MapHook_KeyUp(sender, e);
        }

        protected virtual void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // A click away from any snapped feature does nothing and keeps the current selection.
            if (SnappedFeature == null)
            {
                return;
            }

            if (SelOption == SelectionOption.NewSelection)
            {
                GetSelectionLayer().InternalFeatures.Clear();
            }

            // Each feature id is kept once, so Ctrl-clicking a selected feature again leaves the
            // layer unchanged.
            if (!GetSelectionLayer().InternalFeatures.Contains(SnappedFeature.Id))
            {
                GetSelectionLayer().InternalFeatures.Add(SnappedFeature.Id, SnappedFeature);
            }

            MapCtrl.Refresh(MapSelectionOverlay);

            // What gets reported is decided by GetSelectedDataObject, which may be null when
            // nothing is snapped.
            FireInMemObjOperation(InMemObjOperation.EditSelectFeatures, GetSelectedDataObject());
         }

        protected abstract object[] GetSelectedDataObject();
        protected abstract InMemoryFeatureLayer GetSelectionLayer();
    }
}
