/*
 * Enums and serializable classes that describe a decoded recurrence. Recurrence names its pattern
 * in RecurrencePattern and points to up to four pattern objects, each deriving from RecurrenceBase
 * for its interval and end. The monthly and yearly patterns use RecSubType, and Yearly also uses
 * the Months, Weeks and WeekDays enums.
 */
using System;

namespace TORTEZA.SysMessagingItems
{
    [Serializable]
    public enum RecType
    {
        /// <summary>
        /// Daily is 0, the enum default, so a Recurrence whose RecurrencePattern was never set
        /// reads as Daily.
        /// </summary>
        Daily,
        Weekly,
        Monthly,
        Yearly
    }

    [Serializable]
    public enum RecSubType
    {
        Like,
        Each
    }

    [Serializable]
    public enum Months
    {
        /// <summary>
        /// None takes 0 so that January is 1, matching calendar month numbers, and an unset field
        /// stays None; Weeks and WeekDays follow the same scheme, with First and Sunday at 1.
        /// </summary>
        None, January, February, March, April, May, June,
        July, August, September, October, November, December
    }

    [Serializable]
    public enum Weeks
    {
        None, First, Second, Third, Fourth, Last
    }

    [Serializable]
    public enum WeekDays
    {
        None, Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday,
        /// <summary>
        /// These follow Saturday and take the values 8, 9 and 10.
        /// </summary>
        WeekDay, WeekendDay, Day
    }

    /// <summary>
    /// Recurrence of an appointment or a task, decoded from its recurrence blob.
    /// One of the four patterns is filled, as RecurrencePattern says.
    /// </summary>
    [Serializable]
    public class Recurrence
    {
        public int Duration { get; set; }
        public string RecurreneType { get; set; }
        public DateTime RecurrenceStartDate { get; set; }
        public DateTime RecurrenceEndDate { get; set; }
        public RecType RecurrencePattern { get; set; }
        public Daily DailyRecurrence { get; set; }
        public Weekly WeeklyRecurrence { get; set; }
        public Monthly MonthlyRecurrence { get; set; }
        public Yearly YearlyRecurrence { get; set; }
    }

    /// <summary>
    /// Interval and end of a recurrence: never, after Occurrence times, or by the end date.
    /// </summary>
    [Serializable]
    public class RecurrenceBase
    {
        public int Interval { get; set; }
        public int Occurrence { get; set; }
        /// <summary>
        /// The three end flags are independent bools; this class does not make them exclusive.
        /// </summary>
        public bool NoEndDate { get; set; }
        public bool EndAfter { get; set; }
        public bool EndBy { get; set; }
        public bool RegenerateNewTask { get; set; }
    }

    [Serializable]
    public class Daily : RecurrenceBase
    {
        public bool EveryWeekDay { get; set; }
        public int WeekDaysInNumber { get; set; }
    }

    [Serializable]
    public class Weekly : RecurrenceBase
    {
        /// <summary>
        /// Numeric day set, kept beside the WeekDays text.
        /// </summary>
        public int WeekDaysInNumber { get; set; }
        public string WeekDays { get; set; }
    }

    [Serializable]
    public class Monthly : RecurrenceBase
    {
        public RecSubType RecSubType { get; set; }
        public string DayOfMonth { get; set; }
        public int Week { get; set; }
        public int WeekDaysInNumber { get; set; }
        public string Week_Day { get; set; }
    }

    [Serializable]
    public class Yearly : RecurrenceBase
    {
        public RecSubType RecSubType { get; set; }
        public string DayOfMonth { get; set; }
        public Months MonthOfYearEnum { get; set; }
        public Weeks WeekEnum { get; set; }
        public WeekDays WeekDaysEnum { get; set; }
    }
}
