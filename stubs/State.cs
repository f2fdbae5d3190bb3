// Stand-in for the com.hp.siam framework (not to be had here): the process-wide State with its
// logger, the provider registration and managed mode.
using System;
using System.Collections.Generic;
using com.hp.siam.models;

namespace com.hp.siam.core
{
    public static class State
    {
        public static readonly Logger logger = new Logger();
        public static readonly ManagedMode managedMode = new ManagedMode();

        public static bool IsRegistered { get { return RegisteredProviderCorrelationIdentifier != null; } }
        public static string RegisteredProviderCorrelationIdentifier { get; private set; }

        public static void Register(string identifier, string name, string version, string publisher, string correlationId, Guid guid)
        {
            RegisteredProviderCorrelationIdentifier = correlationId;
            logger.information("Registered {0} ({1} {2}, {3}) as {4}", identifier, name, version, publisher, correlationId);
        }

        public class Logger
        {
            public void verbose(string format, params object[] args) { write("VERBOSE", format, args); }
            public void information(string format, params object[] args) { write("INFO", format, args); }
            public void warning(string format, params object[] args) { write("WARNING", format, args); }
            public void tracein() { write("TRACE", "in", new object[0]); }
            public void traceout(string format, params object[] args) { write("TRACE", "out: " + format, args); }

            static void write(string level, string format, object[] args)
            {
                Console.Error.WriteLine(level + ": " + (args.Length == 0 ? format : string.Format(format, args)));
            }
        }

        public class ManagedMode
        {
            readonly HashSet<string> managed = new HashSet<string>();

            // Accepts only the registered provider, and records it as managed.
            public bool SetComponentManagedMode(SiamExec exec, string correlationId)
            {
                if (!IsRegistered || correlationId != RegisteredProviderCorrelationIdentifier)
                    return false;
                managed.Add(correlationId);
                return true;
            }
        }
    }
}
