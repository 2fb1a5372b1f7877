// Stand-in for the Composite UI Application Block (Microsoft.Practices.CompositeUI): work items with their services,
// items, smart parts, workspaces, UI extension sites, commands and event topics; modules and service dependencies.
namespace Microsoft.Practices.CompositeUI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using Microsoft.Practices.CompositeUI.Collections;
    using Microsoft.Practices.CompositeUI.Commands;
    using Microsoft.Practices.CompositeUI.EventBroker;
    using Microsoft.Practices.CompositeUI.SmartParts;
    using Microsoft.Practices.CompositeUI.UIElements;

    /// <summary>The constructor parameter or property is resolved from the work item's services (up the tree);
    /// one of type <see cref="WorkItem"/> gets the work item itself.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class ServiceDependencyAttribute : Attribute
    {
    }

    /// <summary>Base class of a module; the host builds it in the root work item and calls <see cref="Load"/>.</summary>
    public abstract class ModuleInit
    {
        public virtual void Load()
        {
        }
    }

    /// <summary>
    /// A container of objects sharing services, UI and events. <c>new WorkItem()</c> is a root; children are made
    /// with <c>WorkItems.AddNew&lt;T&gt;()</c>. Every object built or added into a work item gets its
    /// [ServiceDependency]/[CreateNew] properties injected and its [EventSubscription], [EventPublication] and
    /// [CommandHandler] members wired; removing it (or disposing a component) unwires them.
    /// </summary>
    public class WorkItem
    {
        private readonly List<object> _built = new List<object>();
        private readonly List<KeyValuePair<object, Action>> _unwire = new List<KeyValuePair<object, Action>>();
        private ManagedObjectCollection<Command> _commands;
        private ManagedObjectCollection<EventTopic> _eventTopics;

        public WorkItem()
        {
            Services = new ServiceCollection(this);
            Items = new ManagedObjectCollection<object>(this, w => w.Items);
            SmartParts = new ManagedObjectCollection<object>(this, w => w.SmartParts);
            WorkItems = new ManagedObjectCollection<WorkItem>(this, w => w.WorkItems);
            Workspaces = new ManagedObjectCollection<IWorkspace>(this, w => w.Workspaces);
            UIExtensionSites = new UIExtensionSiteCollection(this);
        }

        public WorkItem Parent { get; private set; }

        public WorkItem RootWorkItem => Parent == null ? this : Parent.RootWorkItem;

        public ServiceCollection Services { get; }

        public ManagedObjectCollection<object> Items { get; }

        public ManagedObjectCollection<object> SmartParts { get; }

        public ManagedObjectCollection<WorkItem> WorkItems { get; }

        /// <summary>Workspaces by name; a name not found here is looked up in the parents.</summary>
        public ManagedObjectCollection<IWorkspace> Workspaces { get; }

        public UIExtensionSiteCollection UIExtensionSites { get; }

        /// <summary>Commands by name, kept on the root and created on first access.</summary>
        public ManagedObjectCollection<Command> Commands => Parent != null
            ? RootWorkItem.Commands
            : _commands ?? (_commands = new ManagedObjectCollection<Command>(this, null, id => new Command(id)));

        /// <summary>Event topics by name, kept on the root and created on first access.</summary>
        public ManagedObjectCollection<EventTopic> EventTopics => Parent != null
            ? RootWorkItem.EventTopics
            : _eventTopics ?? (_eventTopics = new ManagedObjectCollection<EventTopic>(this, null, id => new EventTopic(id)));

        /// <summary>Called once the work item has been built into its parent.</summary>
        protected virtual void OnBuiltUp()
        {
        }

        /// <summary>Injects an object's dependencies and wires its events and command handlers (once).</summary>
        internal void BuildUp(object obj)
        {
            lock (_built)
            {
                if (_built.Any(o => ReferenceEquals(o, obj)))
                    return;
                _built.Add(obj);
            }

            var child = obj as WorkItem;
            if (child != null && child != this)
                child.Parent = this;
            Builder.InjectProperties(obj, this);
            Wire(obj);
            if (child != null && child != this)
                child.OnBuiltUp();
        }

        /// <summary>Drops the subscriptions, publications and command handlers of an object.</summary>
        internal void TearDown(object obj)
        {
            List<KeyValuePair<object, Action>> unwire;
            lock (_built)
            {
                if (_built.RemoveAll(o => ReferenceEquals(o, obj)) == 0)
                    return;
                unwire = _unwire.Where(u => ReferenceEquals(u.Key, obj)).ToList();
                _unwire.RemoveAll(u => ReferenceEquals(u.Key, obj));
            }

            foreach (var topic in EventTopics)
                topic.Value.RemoveSubscriptions(obj);
            foreach (var command in Commands)
                command.Value.RemoveHandlers(obj);
            foreach (var u in unwire)
                u.Value();
        }

        private void Wire(object obj)
        {
            EventTopic.CaptureUIThread();
            const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            var type = obj.GetType();
            foreach (var method in type.GetMethods(all))
            {
                foreach (EventSubscriptionAttribute a in method.GetCustomAttributes(typeof(EventSubscriptionAttribute), true))
                    EventTopics[a.Topic].AddSubscription(this, obj, method, a.Thread);
                foreach (CommandHandlerAttribute a in method.GetCustomAttributes(typeof(CommandHandlerAttribute), true))
                    Commands[a.CommandName].AddHandler(obj, method);
            }

            foreach (var ev in type.GetEvents(all))
            {
                foreach (EventPublicationAttribute a in ev.GetCustomAttributes(typeof(EventPublicationAttribute), true))
                {
                    var relay = new PublicationRelay(EventTopics[a.Topic], this, a.Scope);
                    var handler = Delegate.CreateDelegate(ev.EventHandlerType, relay, PublicationRelay.RaiseMethod);
                    ev.GetAddMethod(true).Invoke(obj, new object[] { handler });
                    lock (_built)
                        _unwire.Add(new KeyValuePair<object, Action>(obj, () => ev.GetRemoveMethod(true).Invoke(obj, new object[] { handler })));
                }
            }

            var component = obj as IComponent;
            if (component != null)
                component.Disposed += (s, e) => TearDown(obj);
        }

        /// <summary>Fires a topic when the C# event it is attached to is raised.</summary>
        private sealed class PublicationRelay
        {
            internal static readonly MethodInfo RaiseMethod =
                typeof(PublicationRelay).GetMethod(nameof(Raise), BindingFlags.NonPublic | BindingFlags.Instance);

            private readonly EventTopic _topic;
            private readonly WorkItem _workItem;
            private readonly PublicationScope _scope;

            internal PublicationRelay(EventTopic topic, WorkItem workItem, PublicationScope scope)
            {
                _topic = topic;
                _workItem = workItem;
                _scope = scope;
            }

            private void Raise(object sender, EventArgs e)
            {
                _topic.Fire(sender, e, _workItem, _scope);
            }
        }
    }

    /// <summary>The services of a work item, by the type they are registered as; lookups walk up to the root.</summary>
    public class ServiceCollection
    {
        private readonly WorkItem _owner;
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        internal ServiceCollection(WorkItem owner)
        {
            _owner = owner;
        }

        /// <summary>The service, or null when none is registered.</summary>
        public TService Get<TService>()
        {
            return (TService)Get(typeof(TService), false);
        }

        /// <summary>The service; with <paramref name="ensureExists"/> a missing service throws.</summary>
        public TService Get<TService>(bool ensureExists)
        {
            return (TService)Get(typeof(TService), ensureExists);
        }

        public object Get(Type serviceType)
        {
            return Get(serviceType, false);
        }

        public object Get(Type serviceType, bool ensureExists)
        {
            for (var workItem = _owner; workItem != null; workItem = workItem.Parent)
            {
                object service;
                if (workItem.Services._services.TryGetValue(serviceType, out service))
                    return service;
            }

            // The root's adapter factory catalog is made on first request, with the WinForms factory in it.
            if (serviceType == typeof(IUIElementAdapterFactoryCatalog))
            {
                var catalog = new UIElementAdapterFactoryCatalog();
                _owner.RootWorkItem.Services.Add<IUIElementAdapterFactoryCatalog>(catalog);
                return catalog;
            }

            if (ensureExists)
                throw new ServiceMissingException(serviceType);
            return null;
        }

        /// <summary>Builds a <typeparamref name="TService"/> with injection and registers it as <typeparamref name="TRegisterAs"/>.</summary>
        public TService AddNew<TService, TRegisterAs>() where TService : TRegisterAs
        {
            var service = (TService)Builder.Create(typeof(TService), _owner);
            _services[typeof(TRegisterAs)] = service;
            _owner.BuildUp(service);
            return service;
        }

        /// <summary>Registers an existing object as <typeparamref name="TService"/> (its properties are injected and its events wired).</summary>
        public void Add<TService>(TService serviceInstance)
        {
            _services[typeof(TService)] = serviceInstance;
            _owner.BuildUp(serviceInstance);
        }

        public void Remove<TService>()
        {
            object service;
            if (_services.TryGetValue(typeof(TService), out service))
            {
                _services.Remove(typeof(TService));
                _owner.TearDown(service);
            }
        }
    }

    /// <summary>Thrown when a required service is not registered in the work item tree.</summary>
    public class ServiceMissingException : Exception
    {
        public ServiceMissingException(Type serviceType)
            : base("The service " + serviceType.FullName + " is not registered.")
        {
        }
    }
}
