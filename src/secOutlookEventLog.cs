/*
 * Writes an audit message to the Windows event log under the given log, source and event ID. If
 * that write throws, it writes an information entry with the exception text instead. Static fields
 * hold a log name, a source name and a message prefix.
 */
using System;
using System.Diagnostics;

namespace secOutlook
{
    public class secOutlookEventLog
    {
        public static string m_stringEventLogName = "secOutlook";
        public static string m_stringEventSourceName = "secOutlook";
        public static string m_stringEventTextPrefix = "EMail Attachment Security Audit: ";

        public static void WriteToEventLog(string stringLogName_in, string stringSource_in, string stringMessage_in, EventLogEntryType EventLogEntryType_in, long longEventId_in)
        {

            EventLog eventLog = new EventLog(stringLogName_in, ".", stringSource_in);

            try
            {
                // Category 1 and the caller's entry type go with the event ID.
                System.Diagnostics.EventInstance eventInstance = new System.Diagnostics.EventInstance(longEventId_in, 1, EventLogEntryType_in);

                // The insertion string is passed in the values parameter. 
                string[] stringValues = { stringMessage_in };

                eventLog.WriteEvent(eventInstance, stringValues);
            }
            catch (Exception ex)
            {
                if (eventLog != null)
                {
                    // The fallback entry goes under a source named after the log, not the caller's
                    // source.
                    eventLog.Source = stringLogName_in;
                    eventLog.WriteEntry("INFORMATION: " + ex.Message, EventLogEntryType.Information);
                }
            }
            finally
            {
                // Runs on both the success and the fallback path, so the log handle is always
                // released.
                eventLog.Dispose();
                eventLog = null;
            }

        }
    }
}
