using System.Diagnostics;

namespace CxAudioSvc.Util
{
    public static class CxEventLog
    {
        const string source = "CxAudioSvc";

        // Writes the entry to the Application event log under the service's source.
        public static void Log(string message, EventLogEntryType type)
        {
            EventLog.WriteEntry(source, message, type);
        }
    }
}
