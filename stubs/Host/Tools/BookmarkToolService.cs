// Stand-in for the tools module's bookmark service (LANNOLOR.Welrilio.Tools.Interface.Services): named map
// extents in memory, taken from and shown on the map through its bookmark manager.
namespace LANNOLOR.Welrilio.Tools.Interface.Services
{
    using System.Collections.Generic;
    using System.Windows.Forms;
    using LANNOLOR.Welrilio.Infrastructure.Interface;
    using LANNOLOR.Welrilio.SharedComponents;
    using Microsoft.Practices.CompositeUI;

    public interface IBookmarkToolService
    {
        /// <summary>Stores the map's current extent as a new bookmark.</summary>
        void AddBookmark();

        /// <summary>Shows the bookmarks; double-click zooms to one.</summary>
        void ShowForm();

        /// <summary>The extent of the bookmark, null for an unknown name.</summary>
        Rectangle GetBookmark(string name);
    }

    public class BookmarkToolService : IBookmarkToolService
    {
        private const string MapBookmarkManager = "LANNOLOR.Welrilio.MapView.Interface.Services.IMapBookmarkManager";
        private readonly WorkItem _workItem;

        public BookmarkToolService(WorkItem workItem)
        {
            _workItem = workItem;
        }

        public Dictionary<string, Rectangle> Bookmarks { get; } = new Dictionary<string, Rectangle>();

        public void AddBookmark()
        {
            if (ModuleServices.Invoke(_workItem, MapBookmarkManager, "GetExtent") is Rectangle extent)
                Bookmarks["Bookmark " + (Bookmarks.Count + 1)] = extent;
        }

        public void ShowForm()
        {
            var list = new ListBox { Dock = DockStyle.Fill };
            list.Items.AddRange(new List<string>(Bookmarks.Keys).ToArray());
            list.DoubleClick += (s, e) =>
            {
                if (list.SelectedItem != null)
                    ModuleServices.Invoke(_workItem, MapBookmarkManager, "ZoomTo", (string)list.SelectedItem);
            };
            var form = new Form { Text = "Bookmarks", Width = 240, Height = 300, ShowInTaskbar = false };
            form.Controls.Add(list);
            form.Show();
        }

        public Rectangle GetBookmark(string name) => Bookmarks.TryGetValue(name, out var extent) ? extent : null;
    }
}
