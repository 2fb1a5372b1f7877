// Stand-in for the Composite UI Application Block (Microsoft.Practices.CompositeUI.EventBroker): named event topics
// that deliver to the [EventSubscription] methods of the objects built into the work item tree.
namespace Microsoft.Practices.CompositeUI.EventBroker
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>The thread a subscriber runs on.</summary>
    public enum ThreadOption
    {
        /// <summary>Synchronously on the firing thread.</summary>
        Publisher,

        /// <summary>On a thread-pool thread, without waiting.</summary>
        Background,

        /// <summary>Synchronously on the UI thread.</summary>
        UserInterface
    }

    /// <summary>Which subscribers a publication reaches, relative to the work item it is fired with.</summary>
    public enum PublicationScope
    {
        Global,
        WorkItem,
        Descendants
    }

    /// <summary>The method <c>void M(object sender, TArgs e)</c> receives the topic.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class EventSubscriptionAttribute : Attribute
    {
        public EventSubscriptionAttribute(string topic)
            : this(topic, ThreadOption.Publisher)
        {
        }

        public EventSubscriptionAttribute(string topic, ThreadOption threadOption)
        {
            Topic = topic;
            Thread = threadOption;
        }

        public string Topic { get; }

        public ThreadOption Thread { get; }
    }

    /// <summary>Raising the C# event fires the topic.</summary>
    [AttributeUsage(AttributeTargets.Event, AllowMultiple = true)]
    public sealed class EventPublicationAttribute : Attribute
    {
        public EventPublicationAttribute(string topic, PublicationScope scope)
        {
            Topic = topic;
            Scope = scope;
        }

        public string Topic { get; }

        public PublicationScope Scope { get; }
    }

    /// <summary>A named topic; <see cref="WorkItem.EventTopics"/> creates it on first access.</summary>
    public class EventTopic
    {
        private static SynchronizationContext _uiContext;
        private static Thread _uiThread;

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        internal EventTopic(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Delivers to every subscriber in <paramref name="scope"/> (Global: all; WorkItem: those built in
        /// <paramref name="workItem"/>; Descendants: also its children). Exceptions of the synchronous subscribers are
        /// collected and thrown afterwards as one <see cref="EventTopicException"/>.
        /// </summary>
        public void Fire(object sender, EventArgs e, WorkItem workItem, PublicationScope scope)
        {
            Subscription[] subscriptions;
            lock (_subscriptions)
                subscriptions = _subscriptions.Where(s => InScope(s.Owner, workItem, scope)).ToArray();

            var errors = new List<Exception>();
            foreach (var subscription in subscriptions)
            {
                var s = subscription;
                Exception error = null;
                switch (s.Thread)
                {
                    case ThreadOption.Background:
                        ThreadPool.QueueUserWorkItem(_ => s.Invoke(sender, e));
                        break;
                    case ThreadOption.UserInterface:
                        error = OnUIThread(() => s.Invoke(sender, e));
                        break;
                    default:
                        error = s.Invoke(sender, e);
                        break;
                }

                if (error != null)
                    errors.Add(error);
            }

            if (errors.Count > 0)
                throw new EventTopicException(this, errors);
        }

        internal void AddSubscription(WorkItem owner, object target, MethodInfo method, ThreadOption thread)
        {
            lock (_subscriptions)
                _subscriptions.Add(new Subscription { Owner = owner, Target = target, Method = method, Thread = thread });
        }

        internal void RemoveSubscriptions(object target)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => ReferenceEquals(s.Target, target));
        }

        /// <summary>Remembers the UI thread: the first thread seen with a WinForms synchronization context.</summary>
        internal static void CaptureUIThread()
        {
            var context = SynchronizationContext.Current as WindowsFormsSynchronizationContext;
            if (_uiContext == null && context != null)
            {
                _uiThread = Thread.CurrentThread;
                _uiContext = context;
            }
        }

        private static Exception OnUIThread(Func<Exception> call)
        {
            CaptureUIThread();
            if (_uiContext != null)
            {
                if (Thread.CurrentThread == _uiThread)
                    return call();
                Exception error = null;
                _uiContext.Send(_ => error = call(), null);
                return error;
            }

            var form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            return form != null && form.InvokeRequired ? (Exception)form.Invoke(call) : call();
        }

        private static bool InScope(WorkItem owner, WorkItem workItem, PublicationScope scope)
        {
            if (scope == PublicationScope.Global)
                return true;
            for (var w = owner; w != null; w = scope == PublicationScope.Descendants ? w.Parent : null)
            {
                if (w == workItem)
                    return true;
            }

            return false;
        }

        private sealed class Subscription
        {
            internal WorkItem Owner;
            internal object Target;
            internal MethodInfo Method;
            internal ThreadOption Thread;

            /// <summary>Calls the method; returns what it threw, or null.</summary>
            internal Exception Invoke(object sender, EventArgs e)
            {
                try
                {
                    Method.Invoke(Target, new object[] { sender, e });
                    return null;
                }
                catch (TargetInvocationException ex)
                {
                    return ex.InnerException;
                }
                catch (Exception ex)
                {
                    return ex;
                }
            }
        }
    }

    /// <summary>Carries the exceptions the subscribers of a topic threw.</summary>
    public class EventTopicException : Exception
    {
        public EventTopicException(EventTopic topic, IList<Exception> exceptions)
            : base("Subscribers of topic '" + topic.Name + "' failed: " + exceptions[0].Message, exceptions[0])
        {
            Exceptions = new ReadOnlyCollection<Exception>(exceptions);
        }

        public ReadOnlyCollection<Exception> Exceptions { get; }
    }
}
