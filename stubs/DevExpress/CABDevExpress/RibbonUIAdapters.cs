// Stand-in for the CAB DevExpress extension's UI element adapters: a UI extension site registered with a
// RibbonPage takes RibbonPageGroups; one registered with a RibbonPageGroup, the quick access toolbar or the
// application menu takes BarItems, each Add making a new link of the item there.
namespace CABDevExpress.UIElements
{
    using System;
    using DevExpress.XtraBars;
    using DevExpress.XtraBars.Ribbon;
    using Microsoft.Practices.CompositeUI.UIElements;

    /// <summary>Register in the root work item's IUIElementAdapterFactoryCatalog.</summary>
    public class RibbonUIAdapterFactory : IUIElementAdapterFactory
    {
        public IUIElementAdapter GetAdapter(object uiElement)
        {
            switch (uiElement)
            {
                case RibbonPage page:
                    return new RibbonPageUIAdapter(page);
                case RibbonPageGroup group:
                    return new BarItemLinksUIAdapter(group.ItemLinks);
                case RibbonQuickAccessToolbar toolbar:
                    return new BarItemLinksUIAdapter(toolbar.ItemLinks);
                case ApplicationMenu menu:
                    return new BarItemLinksUIAdapter(menu.ItemLinks);
                default:
                    throw new ArgumentException("No ribbon adapter for " + uiElement, nameof(uiElement));
            }
        }

        public bool Supports(object uiElement)
        {
            return uiElement is RibbonPage || uiElement is RibbonPageGroup
                || uiElement is RibbonQuickAccessToolbar || uiElement is ApplicationMenu;
        }
    }

    /// <summary>Adds RibbonPageGroups to a RibbonPage.</summary>
    public class RibbonPageUIAdapter : IUIElementAdapter
    {
        private readonly RibbonPage _page;

        public RibbonPageUIAdapter(RibbonPage page)
        {
            _page = page;
        }

        public object Add(object uiElement)
        {
            _page.Groups.Add((RibbonPageGroup)uiElement);
            return uiElement;
        }

        public void Remove(object uiElement)
        {
            _page.Groups.Remove((RibbonPageGroup)uiElement);
        }
    }

    /// <summary>Links BarItems into a group, toolbar or menu.</summary>
    public class BarItemLinksUIAdapter : IUIElementAdapter
    {
        private readonly BarItemLinkCollection _links;

        public BarItemLinksUIAdapter(BarItemLinkCollection links)
        {
            _links = links;
        }

        public object Add(object uiElement)
        {
            _links.Add((BarItem)uiElement);
            return uiElement;
        }

        public void Remove(object uiElement)
        {
            for (int i = _links.Count - 1; i >= 0; i--)
            {
                if (_links[i].Item == uiElement)
                    _links.Remove(_links[i]);
            }
        }
    }
}
