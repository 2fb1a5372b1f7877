// Stand-in for the Composite UI Application Block (Microsoft.Practices.CompositeUI.UIElements): UI extension sites,
// the catalog of adapter factories, and the adapter factory for WinForms tool strips and control collections.
namespace Microsoft.Practices.CompositeUI.UIElements
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>The UI extension sites of a work item by name; a name not found here is looked up in the parents.</summary>
    public class UIExtensionSiteCollection
    {
        private readonly WorkItem _owner;
        private readonly Dictionary<string, UIExtensionSite> _sites = new Dictionary<string, UIExtensionSite>();

        internal UIExtensionSiteCollection(WorkItem owner)
        {
            _owner = owner;
        }

        /// <summary>The site; an unknown name throws <see cref="ArgumentException"/>.</summary>
        public UIExtensionSite this[string siteName]
        {
            get
            {
                var site = Find(siteName);
                if (site == null)
                    throw new ArgumentException("No UI extension site is registered as '" + siteName + "'.", nameof(siteName));
                return site;
            }
        }

        public bool Contains(string siteName)
        {
            return Find(siteName) != null;
        }

        /// <summary>Registers <paramref name="uiElement"/> (a tool strip, a ribbon group, ...) as the site <paramref name="siteName"/>.</summary>
        public void RegisterSite(string siteName, object uiElement)
        {
            _sites[siteName] = new UIExtensionSite(_owner, uiElement);
        }

        private UIExtensionSite Find(string siteName)
        {
            for (var workItem = _owner; workItem != null; workItem = workItem.Parent)
            {
                UIExtensionSite site;
                if (workItem.UIExtensionSites._sites.TryGetValue(siteName, out site))
                    return site;
            }

            return null;
        }
    }

    /// <summary>A named place in the UI that items are added to, through the adapter for its UI element.</summary>
    public class UIExtensionSite
    {
        private readonly WorkItem _owner;
        private readonly object _element;
        private IUIElementAdapter _adapter;

        internal UIExtensionSite(WorkItem owner, object element)
        {
            _owner = owner;
            _element = element;
        }

        /// <summary>Adds the item to the site's UI element and returns it. The adapter comes from the factory the root
        /// work item's <see cref="IUIElementAdapterFactoryCatalog"/> finds for the element.</summary>
        public TElement Add<TElement>(TElement uiElement)
        {
            if (_adapter == null)
            {
                var catalog = _owner.RootWorkItem.Services.Get<IUIElementAdapterFactoryCatalog>(true);
                _adapter = catalog.GetFactory(_element).GetAdapter(_element);
            }

            _adapter.Add(uiElement);
            return uiElement;
        }
    }

    /// <summary>The adapter factories; the latest registered factory that supports an element is used for it.</summary>
    public class UIElementAdapterFactoryCatalog : IUIElementAdapterFactoryCatalog
    {
        public UIElementAdapterFactoryCatalog()
        {
            Factories.Add(new WinFormsUIElementAdapterFactory());
        }

        public IList<IUIElementAdapterFactory> Factories { get; } = new List<IUIElementAdapterFactory>();

        public IUIElementAdapterFactory GetFactory(object element)
        {
            for (var i = Factories.Count - 1; i >= 0; i--)
            {
                if (Factories[i].Supports(element))
                    return Factories[i];
            }

            throw new ArgumentException("No UI element adapter factory supports " + element.GetType() + ".", nameof(element));
        }

        public void RegisterFactory(IUIElementAdapterFactory factory)
        {
            Factories.Add(factory);
        }
    }

    /// <summary>Adapters for a ToolStrip (its items), a ToolStripDropDownItem (its drop-down items) and a
    /// Control.ControlCollection (controls).</summary>
    public class WinFormsUIElementAdapterFactory : IUIElementAdapterFactory
    {
        public bool Supports(object uiElement)
        {
            return uiElement is ToolStrip || uiElement is ToolStripDropDownItem || uiElement is Control.ControlCollection;
        }

        public IUIElementAdapter GetAdapter(object uiElement)
        {
            return new Adapter(uiElement);
        }

        private sealed class Adapter : IUIElementAdapter
        {
            private readonly object _element;

            internal Adapter(object element)
            {
                _element = element;
            }

            public object Add(object uiElement)
            {
                var controls = _element as Control.ControlCollection;
                if (controls != null)
                    controls.Add((Control)uiElement);
                else
                    Items.Add((ToolStripItem)uiElement);
                return uiElement;
            }

            public void Remove(object uiElement)
            {
                var controls = _element as Control.ControlCollection;
                if (controls != null)
                    controls.Remove((Control)uiElement);
                else
                    Items.Remove((ToolStripItem)uiElement);
            }

            private ToolStripItemCollection Items =>
                (_element as ToolStrip)?.Items ?? ((ToolStripDropDownItem)_element).DropDownItems;
        }
    }
}
