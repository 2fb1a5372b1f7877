namespace LANNOLOR.Welrilio.MapView
{
    using Microsoft.Practices.CompositeUI;
    using Microsoft.Practices.ObjectBuilder;

    /// <summary>
    /// Caters for <see cref="ModuleController"/> instantiation. 
    /// </summary>
    public class Module : ModuleInit
    {
        private WorkItem _rootWorkItem;

        /// <summary>
        /// <see cref="ModuleInit"/> constructor.
        /// </summary>
        /// <param name="rootWorkItem"></param>
        [InjectionConstructor]
        public Module([ServiceDependency] WorkItem rootWorkItem)
        {
            _rootWorkItem = rootWorkItem;
        }

        /// <summary>
        /// Instantiate controller and run it.
        /// </summary>
        public override void Load()
        {
            // The base load runs before the controller is created.
            base.Load();

            // The controller gets its own child work item under the root work item and starts at
            // once.
            var item = _rootWorkItem.WorkItems.AddNew<Infrastructure.Interface.ControlledWorkItem<ModuleController>>();
            item.Controller.Run();
        }
    }
}
