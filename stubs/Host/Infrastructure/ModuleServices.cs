// Helper of the host stand-ins: calls a service of the map module, which the host modules know only by its
// interface name (the module's interface assembly is built after the stand-ins).
namespace LANNOLOR.Welrilio.Infrastructure.Interface
{
    using System;
    using System.Linq;
    using Microsoft.Practices.CompositeUI;

    internal static class ModuleServices
    {
        /// <summary>Calls method on the service registered under the interface of that full name; null if there is none.</summary>
        public static object Invoke(WorkItem workItem, string interfaceName, string method, params object[] args)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(interfaceName, false))
                .FirstOrDefault(t => t != null);
            var service = type == null || workItem == null ? null : workItem.RootWorkItem.Services.Get(type);
            if (service == null)
                return null;
            var info = type.GetMethods().First(m => m.Name == method && m.GetParameters().Length >= args.Length
                && m.GetParameters().Take(args.Length).Zip(args, (p, a) => a == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(a)).All(x => x));
            var all = info.GetParameters().Select((p, i) => i < args.Length ? args[i] : p.DefaultValue).ToArray();
            return info.Invoke(service, all);
        }
    }
}
