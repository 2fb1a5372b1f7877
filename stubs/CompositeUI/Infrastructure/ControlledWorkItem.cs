// Stand-in for the shell's infrastructure base classes (LANNOLOR.Welrilio.Infrastructure.Interface): a work item run
// by a controller.
namespace LANNOLOR.Welrilio.Infrastructure.Interface
{
    using Microsoft.Practices.CompositeUI;

    /// <summary>Base class of a controller; it is built in its work item, which is injected.</summary>
    public abstract class WorkItemController
    {
        [ServiceDependency]
        public WorkItem WorkItem { get; set; }

        public virtual void Run()
        {
        }
    }

    /// <summary>A work item that builds its <see cref="Controller"/> in itself once it is added to its parent.</summary>
    public class ControlledWorkItem<TController> : WorkItem
    {
        public TController Controller { get; private set; }

        protected override void OnBuiltUp()
        {
            base.OnBuiltUp();
            Controller = Items.AddNew<TController>();
        }
    }
}
