// Stand-in for the Composite UI Application Block (Microsoft.Practices.CompositeUI.Commands): named commands that
// UI events invoke and that run every [CommandHandler] method built into the work item tree.
namespace Microsoft.Practices.CompositeUI.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.ExceptionServices;

    /// <summary>The method <c>void M(object sender, EventArgs e)</c> runs when the named command executes.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandHandlerAttribute : Attribute
    {
        public CommandHandlerAttribute(string commandName)
        {
            CommandName = commandName;
        }

        public string CommandName { get; }
    }

    /// <summary>A named command; <see cref="WorkItem.Commands"/> creates it on first access.</summary>
    public class Command
    {
        private static readonly MethodInfo InvokedMethod =
            typeof(Command).GetMethod(nameof(OnInvoked), BindingFlags.NonPublic | BindingFlags.Instance);

        private readonly List<KeyValuePair<object, MethodInfo>> _handlers = new List<KeyValuePair<object, MethodInfo>>();

        internal Command(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>Executes the command whenever <paramref name="invoker"/> raises its event <paramref name="eventName"/>
        /// (any event whose handler takes (object, an EventArgs type)).</summary>
        public void AddInvoker(object invoker, string eventName)
        {
            var ev = invoker.GetType().GetEvent(eventName);
            if (ev == null)
                throw new ArgumentException(invoker.GetType() + " has no event " + eventName + ".", nameof(eventName));
            ev.AddEventHandler(invoker, Delegate.CreateDelegate(ev.EventHandlerType, this, InvokedMethod));
        }

        /// <summary>Runs every handler of this command, with the command as sender.</summary>
        public void Execute()
        {
            List<KeyValuePair<object, MethodInfo>> handlers;
            lock (_handlers)
                handlers = _handlers.ToList();
            foreach (var handler in handlers)
            {
                try
                {
                    handler.Value.Invoke(handler.Key, new object[] { this, EventArgs.Empty });
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            }
        }

        internal void AddHandler(object target, MethodInfo method)
        {
            lock (_handlers)
                _handlers.Add(new KeyValuePair<object, MethodInfo>(target, method));
        }

        internal void RemoveHandlers(object target)
        {
            lock (_handlers)
                _handlers.RemoveAll(h => ReferenceEquals(h.Key, target));
        }

        private void OnInvoked(object sender, EventArgs e)
        {
            Execute();
        }
    }
}
