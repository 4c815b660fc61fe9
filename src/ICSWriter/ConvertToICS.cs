/*
 * Builds the iCalendar text of one appointment in memory and writes it to a new file.
 * CreateICSText emits the calendar header, a VTIMEZONE for the start zone and a second one for the
 * end zone only when its trimmed name differs, then a VEVENT. In that VEVENT, DTSTART and DTEND
 * carry a TZID when a zone is set, and an RRULE follows when a recurrence object is present. The
 * zone names, offsets and recurrence are read from the appointment as they stand. If setTimeZone
 * and setRecuurence have not run, the event gets floating times and no RRULE. Every line passes
 * through AddLine, and any exception is logged and turns the result into null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Logger;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.ICSWriter
{
    /// <summary>
    /// Writes an appointment as an iCalendar file (RFC 5545): one VEVENT with its subject, start and end,
    /// the time zone that setTimeZone left on it (TZID and a VTIMEZONE) and the recurrence that
    /// setRecuurence left on it (RRULE).
    /// </summary>
    public class ConvertToICS
    {
        /// <summary>
        /// This logger is shared by every instance. The empty name makes ExceptionLogger fall back
        /// to its default log name.
        /// </summary>
        public static ExceptionLogger m_objLogFile = new ExceptionLogger("");
        private const string CLASS_NAME = "ConvertToICS";
        /// <summary>
        /// This is the basic-format local date-time. Adding 'Z' to it gives the UTC form used for
        /// DTSTAMP and for a zoned UNTIL.
        /// </summary>
        private const string LOCAL_TIME = "yyyyMMdd'T'HHmmss";
        private AppointmentItem m_oCalendar;

        public ConvertToICS(AppointmentItem p_oCalendar)
        {
            m_oCalendar = p_oCalendar;
        }

        /// <summary>
        /// Writes the ICS file under a name unique in the folder and returns its path (null on error).
        /// </summary>
        public string CreateICSText(string p_sFolderPath)
        {
            try
            {
                // The same GUID is both the event UID and the file name, so each call writes a new
                // file rather than overwriting an earlier one.
                string sUid = Guid.NewGuid().ToString();
                StringBuilder sbIcs = new StringBuilder();
                AddLine(sbIcs, "BEGIN:VCALENDAR");
                AddLine(sbIcs, "VERSION:2.0");
                AddLine(sbIcs, "PRODID:-//TORTEZA//SysReader2Helper//EN");
                AddTimeZone(sbIcs, m_oCalendar.StartTimeZone, m_oCalendar.StartTimeZoneOffset);
                // ZoneName trims the name and maps an empty one to null. This keeps a second
                // VTIMEZONE with the same TZID out of the file, and gives none at all when the end
                // zone is unset.
                if (ZoneName(m_oCalendar.EndTimeZone) != ZoneName(m_oCalendar.StartTimeZone))
                {
                    AddTimeZone(sbIcs, m_oCalendar.EndTimeZone, m_oCalendar.EndTimeZoneOffset);
                }
                AddLine(sbIcs, "BEGIN:VEVENT");
                AddLine(sbIcs, "UID:" + sUid);
                AddLine(sbIcs, "DTSTAMP:" + DateTime.UtcNow.ToString(LOCAL_TIME + "'Z'", CultureInfo.InvariantCulture));
                AddLine(sbIcs, "SUMMARY:" + EscapeText(m_oCalendar.Subject));
                AddLine(sbIcs, "DTSTART" + TimeValue(m_oCalendar.Start, m_oCalendar.StartTimeZone));
                AddLine(sbIcs, "DTEND" + TimeValue(m_oCalendar.End, m_oCalendar.EndTimeZone));
                if (m_oCalendar.RecurrenceObject != null)
                {
                    AddLine(sbIcs, "RRULE:" + RecurrenceRule(m_oCalendar.RecurrenceObject));
                }
                AddLine(sbIcs, "END:VEVENT");
                AddLine(sbIcs, "END:VCALENDAR");

                // If the folder does not exist, WriteAllText throws, and the catch below turns
                // that into a null result.
                string sPath = Path.Combine(p_sFolderPath, sUid + ".ics");
                // The UTF-8 encoding is built without a byte order mark, so the file's first bytes
                // are BEGIN:VCALENDAR.
                File.WriteAllText(sPath, sbIcs.ToString(), new UTF8Encoding(false));
                return sPath;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, "CreateICSText", ex);
                return null;
            }
        }

        private static string ZoneName(string p_sTimeZone)
        {
            return string.IsNullOrEmpty(p_sTimeZone) ? null : p_sTimeZone.Trim();
        }

        /// <summary>
        /// The "+0530" offset that setTimeZone makes, as a time span; zero when it is missing or of another form.
        /// </summary>
        private static TimeSpan ZoneOffset(string p_sOffset)
        {
            // Only a sign followed by exactly four digits is accepted. The "" that setTimeZone
            // leaves for "(GMT)" therefore means zero.
            if (p_sOffset == null || !Regex.IsMatch(p_sOffset, @"^[+-]\d{4}$"))
            {
                return TimeSpan.Zero;
            }
            // Example: "+0530" gives hours 05 and minutes 30, that is 5:30, and "-0300" gives
            // -3:00 after the negation below.
            TimeSpan tsOffset = new TimeSpan(int.Parse(p_sOffset.Substring(1, 2)), int.Parse(p_sOffset.Substring(3, 2)), 0);
            return p_sOffset[0] == '-' ? tsOffset.Negate() : tsOffset;
        }

        private static void AddTimeZone(StringBuilder p_sbIcs, string p_sTimeZone, string p_sOffset)
        {
            string sZone = ZoneName(p_sTimeZone);
            if (sZone == null)
            {
                return;
            }
            TimeSpan tsOffset = ZoneOffset(p_sOffset);
            // The sign is written separately because the hhmm format prints no sign. For 5:30 the
            // result is "+0530".
            string sOffset = (tsOffset < TimeSpan.Zero ? "-" : "+") + tsOffset.ToString("hhmm");
            AddLine(p_sbIcs, "BEGIN:VTIMEZONE");
            AddLine(p_sbIcs, "TZID:" + EscapeText(sZone));
            AddLine(p_sbIcs, "BEGIN:STANDARD");
            // A single STANDARD part whose from and to offsets are equal gives the zone one fixed
            // offset with no daylight-saving rule.
            AddLine(p_sbIcs, "DTSTART:16010101T000000");
            AddLine(p_sbIcs, "TZOFFSETFROM:" + sOffset);
            AddLine(p_sbIcs, "TZOFFSETTO:" + sOffset);
            AddLine(p_sbIcs, "END:STANDARD");
            AddLine(p_sbIcs, "END:VTIMEZONE");
        }

        /// <summary>
        /// The parameters and value of DTSTART or DTEND: local time with the TZID when a zone is set.
        /// </summary>
        private static string TimeValue(DateTime p_dtTime, string p_sTimeZone)
        {
            string sZone = ZoneName(p_sTimeZone);
            string sTime = p_dtTime.ToString(LOCAL_TIME, CultureInfo.InvariantCulture);
            // The zone name is quoted because parameter values containing commas must be quoted.
            // Example: ;TZID="Chennai, Kolkata, Mumbai, New Delhi":20261214T100000, or
            // :20261214T100000 when no zone is set.
            return sZone == null ? ":" + sTime : ";TZID=\"" + sZone + "\":" + sTime;
        }

        private string RecurrenceRule(Recurrence p_oRecurrence)
        {
            RecurrenceBase oPattern = null;
            // The enum name upper-cased is the FREQ value, so Weekly gives WEEKLY.
            string sRule = "FREQ=" + p_oRecurrence.RecurrencePattern.ToString().ToUpperInvariant();
            switch (p_oRecurrence.RecurrencePattern)
            {
                case RecType.Daily:
                    oPattern = p_oRecurrence.DailyRecurrence;
                    break;
                case RecType.Weekly:
                    oPattern = p_oRecurrence.WeeklyRecurrence;
                    break;
                case RecType.Monthly:
                    oPattern = p_oRecurrence.MonthlyRecurrence;
                    break;
                case RecType.Yearly:
                    oPattern = p_oRecurrence.YearlyRecurrence;
                    break;
            }
            // A pattern value outside the four cases, or a missing pattern object, yields the bare
            // FREQ.
            if (oPattern == null)
            {
                return sRule;
            }
            // INTERVAL is added only when it is positive. An every-weekday daily pattern therefore
            // gives a rule without INTERVAL.
            if (oPattern.Interval > 0)
            {
                sRule += ";INTERVAL=" + oPattern.Interval;
            }
            // EndAfter is checked before EndBy. A pattern with neither end, that is no end date,
            // adds no COUNT or UNTIL.
            if (oPattern.EndAfter)
            {
                sRule += ";COUNT=" + oPattern.Occurrence;
            }
            else if (oPattern.EndBy)
            {
                // the last occurrence is on the end date at the start's time of day; UNTIL is in UTC
                // when DTSTART carries a TZID, in local time when it is floating
                DateTime dtUntil = p_oRecurrence.RecurrenceEndDate.Date + m_oCalendar.Start.TimeOfDay;
                // Example: end date 2027-01-29 and a floating start at 09:00 give 20270129T090000.
                // With offset "+0530" and a start at 10:00, the result is 10:00 minus 5:30, that
                // is 20270129T043000Z.
                sRule += ";UNTIL=" + (ZoneName(m_oCalendar.StartTimeZone) == null
                    ? dtUntil.ToString(LOCAL_TIME, CultureInfo.InvariantCulture)
                    : (dtUntil - ZoneOffset(m_oCalendar.StartTimeZoneOffset)).ToString(LOCAL_TIME + "'Z'", CultureInfo.InvariantCulture));
            }
            Weekly oWeekly = oPattern as Weekly;
            if (oWeekly != null && !string.IsNullOrEmpty(oWeekly.WeekDays))
            {
                // Index 0 is Sunday. WeekDays holds day numbers separated by ';', so "1;3" becomes
                // MO,WE.
                string[] arrDays = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };
                string sByDay = null;
                foreach (string sDay in oWeekly.WeekDays.Split(';'))
                {
                    sByDay += (sByDay == null ? "" : ",") + arrDays[int.Parse(sDay)];
                }
                sRule += ";BYDAY=" + sByDay;
            }
            Daily oDaily = oPattern as Daily;
            // The every-weekday flag adds Monday to Friday, instead of a day list taken from
            // WeekDays.
            if (oDaily != null && oDaily.EveryWeekDay)
            {
                sRule += ";BYDAY=MO,TU,WE,TH,FR";
            }
            return sRule;
        }

        private static string EscapeText(string p_sText)
        {
            // Backslashes are escaped first so the backslashes added for ';' and ',' are not
            // doubled. CRLF is replaced before LF so a pair becomes one \n.
            return (p_sText ?? string.Empty).Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,")
                .Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        /// <summary>
        /// Adds a content line, folded so that no line is longer than 75 octets, ended by CRLF.
        /// </summary>
        private static void AddLine(StringBuilder p_sbIcs, string p_sLine)
        {
            int iOctets = 0;
            foreach (char c in p_sLine)
            {
                // Characters are counted by their UTF-8 length, because the 75-octet limit counts
                // bytes, not characters.
                int iCharOctets = Encoding.UTF8.GetByteCount(new[] { c });
                if (iOctets + iCharOctets > 75)
                {
                    // A fold is CRLF followed by a space. The counter restarts at 1 because that
                    // space occupies the first octet of the continuation line.
                    p_sbIcs.Append("\r\n ");
                    iOctets = 1;
                }
                p_sbIcs.Append(c);
                iOctets += iCharOctets;
            }
            p_sbIcs.Append("\r\n");
        }
    }
}
