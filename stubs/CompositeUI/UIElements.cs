// Stand-in for the Composite UI Application Block (Microsoft.Practices.CompositeUI.UIElements):
// the adapters through which a UI extension site adds items to the UI element registered under its name.
namespace Microsoft.Practices.CompositeUI.UIElements
{
    using System.Collections.Generic;

    /// <summary>Adds items to, and removes them from, one UI element (a tool strip, a ribbon group, ...).</summary>
    public interface IUIElementAdapter
    {
        object Add(object uiElement);

        void Remove(object uiElement);
    }

    /// <summary>Makes adapters for the kinds of UI element it supports.</summary>
    public interface IUIElementAdapterFactory
    {
        IUIElementAdapter GetAdapter(object uiElement);

        bool Supports(object uiElement);
    }

    /// <summary>The service that finds the adapter factory for a UI element; the root work item holds one.</summary>
    public interface IUIElementAdapterFactoryCatalog
    {
        IList<IUIElementAdapterFactory> Factories { get; }

        IUIElementAdapterFactory GetFactory(object element);

        void RegisterFactory(IUIElementAdapterFactory factory);
    }
}
