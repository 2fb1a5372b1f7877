namespace LANNOLOR.Welrilio.MapView.Views.MapUtility
{
    /// <summary>
    /// The view of the selectable layers, driven by <see cref="SelectionLayersPresenter"/>.
    /// </summary>
    public interface ISelectionLayersView
    {
    }
}
