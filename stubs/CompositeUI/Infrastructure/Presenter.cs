// Stand-in for the shell's infrastructure base classes (LANNOLOR.Welrilio.Infrastructure.Interface): the presenter
// of a view.
namespace LANNOLOR.Welrilio.Infrastructure.Interface
{
    using System;
    using Microsoft.Practices.CompositeUI;

    /// <summary>Base class of a view's presenter. Setting <see cref="View"/> calls <see cref="OnViewSet"/>.</summary>
    public abstract class Presenter<TView> : IDisposable
    {
        private TView _view;

        [ServiceDependency]
        public WorkItem WorkItem { get; set; }

        public TView View
        {
            get { return _view; }
            set
            {
                _view = value;
                OnViewSet();
            }
        }

        public virtual void OnViewReady()
        {
        }

        public virtual void OnCloseView()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OnViewSet()
        {
        }

        /// <summary>Closes the view in the workspaces of the work item tree and removes it from the smart parts.</summary>
        protected virtual void CloseView()
        {
            for (var workItem = WorkItem; workItem != null; workItem = workItem.Parent)
            {
                foreach (var workspace in workItem.Workspaces)
                    workspace.Value.Close(View);
            }

            WorkItem?.SmartParts.Remove(View);
        }

        /// <summary>Removes the presenter from its work item, which drops its event subscriptions.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                WorkItem?.Items.Remove(this);
        }
    }
}
