/*
 * Adds to the base enable check the rule that at least one MUID must be selected in
 * MapToolSelectorBase, and requires subclasses to turn a shape or key into a database command.
 */
using LANNOLOR.Welrilio.SharedComponents;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    abstract class MapToolSelectionRelatedBase : MapToolBase
    {
        protected abstract DataModule.Interface.Services.ICommand UpdateDataBase(object shape);

        protected override bool IsEnable()
        {
            return MapToolSelectorBase.SelectionMuids.Count > 0 && base.IsEnable();
        }

        protected override bool OnActivated()
        {
            if (!base.OnActivated())
            {
                return false;
            }
            return true;
        }

    }
}
