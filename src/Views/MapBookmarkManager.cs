using LANNOLOR.Welrilio.MapView.Interface.Services;
using LANNOLOR.Welrilio.SharedComponents;
using LANNOLOR.Welrilio.Tools.Interface.Services;
using Microsoft.Practices.CompositeUI;

namespace LANNOLOR.Welrilio.MapView.Views
{
    /// <summary>
    /// Manager for handling book  marks, zoom to bookmark, pan to bookmark.
    /// </summary>
    public class MapBookmarkManager : IMapBookmarkManager
    {
        Microsoft.Practices.CompositeUI.WorkItem _workItem;
        /// <summary>
        /// Injected by the Composite UI container; every method dereferences it, so none may run
        /// before injection.
        /// </summary>
        [ServiceDependency]
        public WorkItem WorkItem
        {
            get { return _workItem; }
            set { _workItem = value; }
        }
    
        public void AddBookmark()
        {
            // Services are resolved from the root work item on each call, so the bookmark service
            // must be registered there, not on this work item.
            var bookmarkService = _workItem.RootWorkItem.Services.Get<IBookmarkToolService>();
            bookmarkService.AddBookmark();
        }

        public void ShowBookmarks()
        {
            var bookmarkService = _workItem.RootWorkItem.Services.Get<IBookmarkToolService>();
            bookmarkService.ShowForm();
        }
        /// <summary>
        /// Get current mapview extent.
        /// </summary>
        /// <returns></returns>
        public Rectangle GetExtent()
        {
            return MapUtility.MapUtils.GetRectangle(MapTools.MapToolBase.MapCurrentExtent);
        }

        /// <summary>
        /// Zoom to the selected bookmark.
        /// </summary>
        /// <param name="bookmark"></param>
        public void ZoomTo(string bookmark)
        {
            var bookmarkService = _workItem.RootWorkItem.Services.Get<IBookmarkToolService>();
            var extent = bookmarkService.GetBookmark(bookmark);
            // The cast to object forces a reference null check, so any == overload on Rectangle is
            // bypassed; an unknown bookmark name then does nothing instead of zooming.
            if ((object)extent != null)
            {
                ZoomTo(extent);
            }
        }
        /// <summary>
        /// Zoom the mapview extent to the specified Rectangle
        /// </summary>
        /// <param name="extent"></param>
        public void ZoomTo(Rectangle extent)
        {
            // Passing true makes Get throw when IMapViewLayers is not registered, so a missing map
            // service fails loudly here rather than as a null reference on the next line.
            var mapViewLayerService = _workItem.RootWorkItem.Services.Get<IMapViewLayers>(true);
            mapViewLayerService.ZoomTo(extent);
        }

        /// <summary>
        /// Pan mapview extent to the specified a Rectangle
        /// </summary>
        /// <param name="extent"></param>
        public void PanTo(Rectangle extent)
        {
            var mapViewLayerService = _workItem.RootWorkItem.Services.Get<IMapViewLayers>(true);
            mapViewLayerService.PanTo(extent);
        }
    }
}
