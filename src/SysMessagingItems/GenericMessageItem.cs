/*
 * Serializable data holders for items read from an archive, with no behaviour of their own. In the
 * example program, an AppointmentItem is filled with its subject, times, time zone text and
 * recurrence fields. It is then passed through setTimeZone, setRecuurence and CreateIcsFile in
 * that order, and ICSPath is left null when no ICS file was written.
 */
using System;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Base class of the items read from an OLM archive.
    /// setRecuurence switches on the full type name of the derived items, so they keep their names.
    /// </summary>
    [Serializable]
    public class GenericMessageItem
    {
    }

    [Serializable]
    public class Mail : GenericMessageItem
    {
        public DateTime ReceivedDateTime { get; set; }
        public DateTime SentOn { get; set; }
    }

    [Serializable]
    public class AppointmentItem : GenericMessageItem
    {
        public string Subject { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public DateTime ReceivedTime { get; set; }
        public DateTime SentOn { get; set; }
        public DateTime ClipStart { get; set; }
        public DateTime ClipEnd { get; set; }
        public int Duration { get; set; }
        public string TimeZone { get; set; }
        public string StartTimeZone { get; set; }
        public string EndTimeZone { get; set; }
        public string StartTimeZoneOffset { get; set; }
        public string EndTimeZoneOffset { get; set; }
        public int RecurrenceType { get; set; }
        /// <summary>
        /// Hex text, as the example program sets it.
        /// </summary>
        public string RecurrenceState { get; set; }
        /// <summary>
        /// Holds the decoded form of RecurrenceState; TaskItem names the same slot
        /// ObjectRecurrence, so code that serves both types must use each name.
        /// </summary>
        public Recurrence RecurrenceObject { get; set; }
        public string ICSPath { get; set; }
    }

    [Serializable]
    public class TaskItem : GenericMessageItem
    {
        public DateTime ReceivedTime { get; set; }
        public DateTime SentOn { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime EndDate { get; set; }
        public int RecurrenceType { get; set; }
        public string RecurrenceState { get; set; }
        public Recurrence ObjectRecurrence { get; set; }
    }
}
