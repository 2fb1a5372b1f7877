using LANNOLOR.Welrilio.SharedComponents;

namespace LANNOLOR.Welrilio.MapView.Interface.Services
{
    /// <summary>
    /// Adds and shows bookmarks of map extents, and zooms or pans to them.
    /// </summary>
    public interface IMapBookmarkManager
    {
        void AddBookmark();

        void ShowBookmarks();

        Rectangle GetExtent();

        void ZoomTo(string bookmark);

        void ZoomTo(Rectangle extent);

        void PanTo(Rectangle extent);
    }
}
