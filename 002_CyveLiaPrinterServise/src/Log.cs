/*
 * Writes each message as an Information entry in the Windows Application event log, under a fixed
 * source name and prefix.
 */
using System.Diagnostics;

namespace CyveLiaPrinter.Servise
{
    public static class Log
    {
        public static void SaveLog(string Message)
        {
            using (EventLog eventLog = new EventLog("Application"))
            {
                eventLog.Source = "CyveLia Printer Servise";
                eventLog.WriteEntry("Log Zeus Printer : " + Message, EventLogEntryType.Information);
            }


        }

    }
}
