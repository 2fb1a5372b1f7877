// Stand-in for the host's log service: writes the messages to the console.
namespace LANNOLOR.Welrilio.Infrastructure.Interface
{
    using System;
    using System.Diagnostics;

    /// <summary>Writes log messages to the console (Verbose ones only when ShowVerbose is set).</summary>
    public class ConsoleLogService : ILogService
    {
        public bool ShowVerbose { get; set; }

        public void AddToView(string message, TraceEventType level)
        {
            if (level == TraceEventType.Verbose && !ShowVerbose)
                return;
            Console.WriteLine("[{0}] {1}", level, message);
        }
    }
}
