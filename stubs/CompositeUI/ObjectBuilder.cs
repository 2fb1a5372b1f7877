// Stand-in for ObjectBuilder (Microsoft.Practices.ObjectBuilder): the attributes that steer injection, and the
// reflection builder the work items use to create objects and fill their dependencies.
namespace Microsoft.Practices.ObjectBuilder
{
    using System;

    /// <summary>Marks the constructor the builder calls.</summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class InjectionConstructorAttribute : Attribute
    {
    }

    /// <summary>The property (or parameter) gets a new object built in the same work item.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class CreateNewAttribute : Attribute
    {
    }
}

namespace Microsoft.Practices.CompositeUI
{
    using System;
    using System.Linq;
    using System.Reflection;
    using Microsoft.Practices.ObjectBuilder;

    /// <summary>Creates objects and injects their dependencies from a work item.</summary>
    internal static class Builder
    {
        /// <summary>Calls the [InjectionConstructor] (else the public constructor with the fewest parameters).</summary>
        internal static object Create(Type type, WorkItem workItem)
        {
            var ctors = type.GetConstructors();
            var ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectionConstructorAttribute), false))
                       ?? ctors.OrderBy(c => c.GetParameters().Length).FirstOrDefault();
            if (ctor == null)
                throw new InvalidOperationException(type + " has no public constructor to build it with.");

            var args = ctor.GetParameters()
                .Select(p => Resolve(p.ParameterType, p.IsDefined(typeof(CreateNewAttribute), false), workItem))
                .ToArray();
            return ctor.Invoke(args);
        }

        /// <summary>Sets the [ServiceDependency] and [CreateNew] properties of an object.</summary>
        internal static void InjectProperties(object obj, WorkItem workItem)
        {
            foreach (var property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var createNew = property.IsDefined(typeof(CreateNewAttribute), true);
                if (property.CanWrite && (createNew || property.IsDefined(typeof(ServiceDependencyAttribute), true)))
                    property.SetValue(obj, Resolve(property.PropertyType, createNew, workItem), null);
            }
        }

        /// <summary>A WorkItem dependency is the work item itself; others are services found up the tree.</summary>
        private static object Resolve(Type type, bool createNew, WorkItem workItem)
        {
            if (createNew)
                return workItem.Items.AddNew(type, null);
            if (type == typeof(WorkItem))
                return workItem;
            return workItem.Services.Get(type, true);
        }
    }
}
