/*
 * Tests SysReader2CommanMethods through its public calls: the choice of scan types, date
 * filtering, splitting of time-zone names, decoding of recurrence blobs, and ICS writing.
 * Recurrence cases build their blobs with Blob, decode them through DecodeAppointment with a fixed
 * clip range, and check the resulting pattern objects. ICS cases run setTimeZone and then
 * setRecuurence before CreateIcsFile, and read the written file back. Checks on the log capture
 * only the lines added during the call, using StoreTests.NewLogLines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;
using TORTEZA.SysReader2Helper;
using Xunit;

namespace SysReader2Helper.Tests
{
    public class CommanMethodsTests
    {
        /// <summary>
        /// xUnit creates a new test-class instance for each test, so no state carries over from one
        /// test to the next.
        /// </summary>
        private readonly SysReader2CommanMethods m_oMethods = new SysReader2CommanMethods();

        // weekly, every week on Monday and Wednesday (mask 0x0A), ending after 10 (0x2022)
        private const string WEEKLY_BLOB = "043004300B20010000000000000001000000000000000A000000222000000A00000000000000";
        /// <summary>
        /// These are the end-type values passed to Blob. In the hex text they appear little-endian,
        /// so END_AFTER shows as 22200000 in WEEKLY_BLOB.
        /// </summary>
        private const int END_BY = 0x2021, END_AFTER = 0x2022, NO_END = 0x2023;

        /// <summary>
        /// A recurrence blob as MS-OXOCAL lays it out: versions 0x3004, frequency, pattern type,
        /// calendar type 0, first date 0, period, sliding flag 0, the pattern's own fields,
        /// end type, occurrence count, first day of week 0.
        /// </summary>
        private static string Blob(int p_iFrequency, int p_iPatternType, int p_iPeriod, int p_iEndType, int p_iCount, params int[] p_arrPatternFields)
        {
            List<byte> lstBytes = new List<byte>();
            // These are two-byte values written little-endian, so 0x3004 becomes "0430" in the hex
            // text.
            foreach (int iShort in new[] { 0x3004, 0x3004, p_iFrequency, p_iPatternType, 0 })
            {
                lstBytes.AddRange(BitConverter.GetBytes((short)iShort));
            }
            // The first date, the period and the sliding flag come before the pattern fields.
            // Example: Blob(0x200B, 1, 1, END_AFTER, 10, 0x0A) gives exactly WEEKLY_BLOB.
            List<int> lstInts = new List<int> { 0, p_iPeriod, 0 };
            lstInts.AddRange(p_arrPatternFields);
            lstInts.AddRange(new[] { p_iEndType, p_iCount, 0 });
            foreach (int iInt in lstInts)
            {
                lstBytes.AddRange(BitConverter.GetBytes(iInt));
            }
            // BitConverter.ToString separates the bytes with dashes, and removing them leaves
            // plain hex.
            return BitConverter.ToString(lstBytes.ToArray()).Replace("-", "");
        }

        private Recurrence DecodeAppointment(int p_iRecurrenceType, string p_sBlob)
        {
            // The clip dates matter to the results. ClipEnd 2027-03-31 becomes the end-by date,
            // and the yearly month comes from ClipStart in December.
            AppointmentItem oCalendar = new AppointmentItem
            {
                RecurrenceType = p_iRecurrenceType,
                RecurrenceState = p_sBlob,
                ClipStart = new DateTime(2026, 12, 10),
                ClipEnd = new DateTime(2027, 3, 31)
            };
            // setRecuurence leaves its result on the item, where it is read back below.
            m_oMethods.setRecuurence(oCalendar);
            return oCalendar.RecurrenceObject;
        }

        private static AppointmentItem ChennaiWeeklyAppointment()
        {
            return new AppointmentItem
            {
                Subject = "Review, part 1",
                Start = new DateTime(2026, 12, 14, 10, 0, 0),
                End = new DateTime(2026, 12, 14, 11, 0, 0),
                TimeZone = "(GMT+05:30) Chennai, Kolkata, Mumbai, New Delhi",
                RecurrenceType = 2,
                RecurrenceState = WEEKLY_BLOB
            };
        }

        [Fact]
        public void ScanPlan_CheckAllSetsEveryFlag()
        {
            scanObject oScan = null;
            // A null scanObject goes in by reference and comes back filled in.
            m_oMethods.GetScanObject(new CheckItemType { bChkAll = true }, ref oScan);

            Assert.True(oScan.m_bMail && oScan.m_bCalendar && oScan.m_bContact && oScan.m_bTask
                && oScan.m_bJournal && oScan.m_bNote && oScan.m_bDistList);
        }

        [Fact]
        public void ScanPlan_ChosenTypesOnly_AndMailOnlyWithoutAChoice()
        {
            scanObject oScan = null;
            m_oMethods.GetScanObject(new CheckItemType { bCkhCalendar = true, bCkhTask = true, bCkhNote = true }, ref oScan);
            // The flag order is mail, calendar, contact, task, journal, note, distribution list
            // (see Flags).
            Assert.Equal(new[] { false, true, false, true, false, true, false }, Flags(oScan));

            // With no choice at all (null), only mail is scanned.
            m_oMethods.GetScanObject(null, ref oScan);
            Assert.Equal(new[] { true, false, false, false, false, false, false }, Flags(oScan));
        }

        private static bool[] Flags(scanObject p_oScan)
        {
            return new[] { p_oScan.m_bMail, p_oScan.m_bCalendar, p_oScan.m_bContact, p_oScan.m_bTask,
                p_oScan.m_bJournal, p_oScan.m_bNote, p_oScan.m_bDistList };
        }

        [Fact]
        public void DateFilter_MailReceivedInsideTheRangePasses()
        {
            GetParams oParams = new GetParams();
            oParams.ObjectFilter.ObjDateMailFrom = new DateTime(2026, 1, 1);
            oParams.ObjectFilter.ObjDateMailTo = new DateTime(2026, 12, 31);
            bool bPass = false;

            // Only the mail range is set, and the item's received date of 2026-06-01 lies inside
            // it. bPass starts false, so the assert shows that the filter set it.
            m_oMethods.applyFilter(ref bPass, oParams, new Mail { ReceivedDateTime = new DateTime(2026, 6, 1) }, MailItemType.Note);

            Assert.True(bPass);
        }

        [Fact]
        public void DateFilter_OutsideRangeFails_NoRangePasses_TaskFallsBackToSentOn()
        {
            GetParams oParams = new GetParams();
            AppointmentItem oLate = new AppointmentItem { ReceivedTime = new DateTime(2027, 2, 1) };
            bool bPass = false;
            // With no range set, every date is still MinValue and even a 2027 item passes.
            m_oMethods.applyFilter(ref bPass, oParams, oLate, MailItemType.Appointment);
            Assert.True(bPass);

            oParams.ObjectFilter.ObjDateCalFrom = oParams.ObjectFilter.ObjDateTaskFrom = new DateTime(2026, 1, 1);
            oParams.ObjectFilter.ObjDateCalTo = oParams.ObjectFilter.ObjDateTaskTo = new DateTime(2026, 12, 31);
            // A received date of 2027-02-01 lies after the To date 2026-12-31, so the item fails.
            m_oMethods.applyFilter(ref bPass, oParams, oLate, MailItemType.Appointment);
            Assert.False(bPass);

            // This task has no received date set, and its SentOn of 2026-03-01 inside the task
            // range makes it pass.
            m_oMethods.applyFilter(ref bPass, oParams, new TaskItem { SentOn = new DateTime(2026, 3, 1) }, MailItemType.Task);
            Assert.True(bPass);
        }

        [Fact]
        public void DateFilter_ItemOfTheWrongClassIsLogged()
        {
            GetParams oParams = new GetParams();
            oParams.ObjectFilter.ObjDateCalFrom = new DateTime(2026, 1, 1);
            oParams.ObjectFilter.ObjDateCalTo = new DateTime(2026, 12, 31);
            // bPass starts true. The mail passed as an appointment only produces a log line and
            // leaves the flag as it was.
            bool bPass = true;

            string sLines = StoreTests.NewLogLines("SysReader2Helper",
                () => m_oMethods.applyFilter(ref bPass, oParams, new Mail(), MailItemType.Appointment));

            Assert.Contains("\tSysReader2CommanMethods\tapplyFilter\t", sLines);
            Assert.True(bPass);
        }

        [Fact]
        public void TimeZone_NameAndOffsetAreTakenFromTheOutlookName()
        {
            AppointmentItem oCalendar = ChennaiWeeklyAppointment();

            m_oMethods.setTimeZone(ref oCalendar);

            // The name follows the closing parenthesis and a space, so it is trimmed before being
            // compared.
            Assert.Equal("Chennai, Kolkata, Mumbai, New Delhi", oCalendar.TimeZone.Trim());
            Assert.Equal(oCalendar.TimeZone, oCalendar.StartTimeZone);
            Assert.Equal(oCalendar.TimeZone, oCalendar.EndTimeZone);
            // "+05:30" in the name becomes "+0530", which is the form ConvertToICS.ZoneOffset
            // accepts.
            Assert.Equal("+0530", oCalendar.StartTimeZoneOffset);
            Assert.Equal("+0530", oCalendar.EndTimeZoneOffset);

            oCalendar.TimeZone = "(GMT) Greenwich Mean Time : Dublin, Edinburgh, Lisbon, London";
            m_oMethods.setTimeZone(ref oCalendar);
            Assert.Equal("Greenwich Mean Time : Dublin, Edinburgh, Lisbon, London", oCalendar.TimeZone.Trim());
            // "(GMT)" contains no number, so the offset is "" and ConvertToICS writes +0000 for
            // it.
            Assert.Equal("", oCalendar.StartTimeZoneOffset);
        }

        [Fact]
        public void TimeZone_NameWithoutParenthesisIsLeftAsItIs()
        {
            AppointmentItem oCalendar = new AppointmentItem { TimeZone = "UTC" };

            m_oMethods.setTimeZone(ref oCalendar);

            Assert.Equal("UTC", oCalendar.TimeZone);
            // When there is no parenthesis, the name is left unchanged and no start or end zone is
            // set.
            Assert.Null(oCalendar.StartTimeZone);
        }

        [Fact]
        public void Recurrence_WeeklyBlobGivesDaysIntervalAndEndAfterCount()
        {
            Recurrence oRec = DecodeAppointment(2, WEEKLY_BLOB);

            Assert.Equal(RecType.Weekly, oRec.RecurrencePattern);
            // Mask 0x0A has bits 1 and 3 set, which give Monday and Wednesday as "1;3".
            Assert.Equal("1;3", oRec.WeeklyRecurrence.WeekDays);
            Assert.Equal(1, oRec.WeeklyRecurrence.Interval);
            Assert.True(oRec.WeeklyRecurrence.EndAfter);
            Assert.False(oRec.WeeklyRecurrence.NoEndDate || oRec.WeeklyRecurrence.EndBy);
            Assert.Equal(10, oRec.WeeklyRecurrence.Occurrence);
        }

        [Fact]
        public void Recurrence_DailyEveryNDaysNeverEnds_EveryWeekdayEndsByDate()
        {
            // daily (0x200A), pattern type 0, every 2 days (2880 minutes), no end
            Daily oEveryTwoDays = DecodeAppointment(1, Blob(0x200A, 0, 2880, NO_END, 10)).DailyRecurrence;
            // A daily period of 2880 minutes is 2880 / 1440, that is every 2 days.
            Assert.Equal(2, oEveryTwoDays.Interval);
            Assert.True(oEveryTwoDays.NoEndDate);
            Assert.False(oEveryTwoDays.EveryWeekDay);

            // daily (0x200A), pattern type 1 (week), every week on Monday to Friday (mask 0x3E), ending by a date
            Recurrence oRec = DecodeAppointment(1, Blob(0x200A, 1, 1, END_BY, 80, 0x3E));
            // A week pattern of Monday to Friday (bits 1 to 5) is read as every weekday.
            Assert.True(oRec.DailyRecurrence.EveryWeekDay);
            Assert.Equal(0x3E, oRec.DailyRecurrence.WeekDaysInNumber);
            Assert.True(oRec.DailyRecurrence.EndBy);
            // The end-by date is taken from ClipEnd in DecodeAppointment.
            Assert.Equal(new DateTime(2027, 3, 31), oRec.RecurrenceEndDate);
        }

        [Fact]
        public void Recurrence_MonthlyOnADayOfTheMonthAndOnTheNthWeekday()
        {
            // monthly (0x200C), pattern type 2, every 2 months on day 15, no end
            Monthly oLike = DecodeAppointment(3, Blob(0x200C, 2, 2, NO_END, 10, 15)).MonthlyRecurrence;
            // Pattern type 2 gives Like, with the day of the month kept as a string.
            Assert.Equal(RecSubType.Like, oLike.RecSubType);
            Assert.Equal("15", oLike.DayOfMonth);
            Assert.Equal(2, oLike.Interval);

            // monthly (0x200C), pattern type 3, every month on the second (2) Monday (mask 0x02), ending after 6
            Monthly oEach = DecodeAppointment(3, Blob(0x200C, 3, 1, END_AFTER, 6, 0x02, 2)).MonthlyRecurrence;
            Assert.Equal(RecSubType.Each, oEach.RecSubType);
            // "2.1" is the second week and day 1, Monday, which is bit 1 of mask 0x02.
            Assert.Equal("2.1", oEach.Week_Day);
            Assert.Equal(6, oEach.Occurrence);
        }

        [Fact]
        public void Recurrence_YearlyOnADayOfTheStartMonthAndOnTheLastWeekday()
        {
            // yearly (0x200D), pattern type 2, every 12 months on day 10, no end; read where dates are day-first
            CultureInfo oCulture = Thread.CurrentThread.CurrentCulture;
            // The culture is switched to day-first dates for the decoding only, and restored
            // before the asserts.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            Recurrence oRec = DecodeAppointment(4, Blob(0x200D, 2, 12, NO_END, 10, 10));
            Thread.CurrentThread.CurrentCulture = oCulture;
            Assert.Equal(RecSubType.Like, oRec.YearlyRecurrence.RecSubType);
            Assert.Equal("10", oRec.YearlyRecurrence.DayOfMonth);
            // A yearly period of 12 months gives an interval of 1 year.
            Assert.Equal(1, oRec.YearlyRecurrence.Interval);
            // The month is December, which is the month of ClipStart (2026-12-10).
            Assert.Equal(Months.December, oRec.YearlyRecurrence.MonthOfYearEnum);

            // yearly (0x200D), pattern type 3, every 12 months on the last (5) weekday (mask 0x3E)
            Yearly oEach = DecodeAppointment(4, Blob(0x200D, 3, 12, NO_END, 10, 0x3E, 5)).YearlyRecurrence;
            Assert.Equal(RecSubType.Each, oEach.RecSubType);
            // Week value 5 gives Last, and mask 0x3E (Monday to Friday) gives WeekDay.
            Assert.Equal(Weeks.Last, oEach.WeekEnum);
            Assert.Equal(WeekDays.WeekDay, oEach.WeekDaysEnum);
        }

        [Fact]
        public void Recurrence_ShortBlobIsLoggedAndAttachesNoHalfFilledPattern()
        {
            string sLines = StoreTests.NewLogLines("SysReader2Helper", () =>
            {
                // "0430" holds only two bytes. Each set*Rec method logs the failure, and no
                // pattern object is attached.
                Assert.Null(DecodeAppointment(1, "0430").DailyRecurrence);
                Assert.Null(DecodeAppointment(2, "0430").WeeklyRecurrence);
                Assert.Null(DecodeAppointment(3, "0430").MonthlyRecurrence);
                Assert.Null(DecodeAppointment(4, "0430").YearlyRecurrence);
            });

            // Each of the four pattern methods writes its own log line.
            foreach (string sMethod in new[] { "setDailyRec", "setWeeklyRec", "setMonthlyRec", "setYearlyRec" })
            {
                Assert.Contains("\tSysReader2CommanMethods\t" + sMethod + "\t", sLines);
            }
        }

        [Fact]
        public void Recurrence_TaskTypeIsTakenFromTheBlobFrequency()
        {
            // monthly (0x200C), pattern type 2, every month on day 1, ending after 3
            TaskItem oTask = new TaskItem { DueDate = new DateTime(2026, 12, 1), RecurrenceState = Blob(0x200C, 2, 1, END_AFTER, 3, 1) };

            m_oMethods.setRecuurence(oTask);

            // The monthly frequency 0x200C gives type 2, and the recurrence starts on the due
            // date.
            Assert.Equal(2, oTask.RecurrenceType);
            Assert.Equal(RecType.Monthly, oTask.ObjectRecurrence.RecurrencePattern);
            Assert.Equal(3, oTask.ObjectRecurrence.MonthlyRecurrence.Occurrence);
            Assert.Equal(oTask.DueDate, oTask.ObjectRecurrence.RecurrenceStartDate);
        }

        [Fact]
        public void IcsFile_IsWrittenInANewFolderWithZoneAndRecurrence()
        {
            // This nested folder does not exist yet, so the test checks that CreateIcsFile creates
            // it.
            string sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "ics");
            AppointmentItem oCalendar = ChennaiWeeklyAppointment();
            m_oMethods.setTimeZone(ref oCalendar);
            m_oMethods.setRecuurence(oCalendar);

            m_oMethods.CreateIcsFile(ref oCalendar, sFolder);

            Assert.Equal(sFolder, Path.GetDirectoryName(oCalendar.ICSPath));
            string sIcs = File.ReadAllText(oCalendar.ICSPath);
            Assert.StartsWith("BEGIN:VCALENDAR\r\nVERSION:2.0\r\n", sIcs);
            // The comma in the subject is escaped by EscapeText.
            Assert.Contains("\r\nSUMMARY:Review\\, part 1\r\n", sIcs);
            Assert.Contains("\r\nTZOFFSETFROM:+0530\r\nTZOFFSETTO:+0530\r\n", sIcs);
            // In the TZID parameter the name is quoted, not escaped. The time is local, 10:00.
            Assert.Contains("\r\nDTSTART;TZID=\"Chennai, Kolkata, Mumbai, New Delhi\":20261214T100000\r\n", sIcs);
            // This rule is decoded from WEEKLY_BLOB: interval 1, 10 occurrences, Monday and
            // Wednesday.
            Assert.Contains("\r\nRRULE:FREQ=WEEKLY;INTERVAL=1;COUNT=10;BYDAY=MO,WE\r\n", sIcs);
            Assert.EndsWith("END:VEVENT\r\nEND:VCALENDAR\r\n", sIcs);
        }

        [Fact]
        public void IcsFile_WithoutZoneHasFloatingTimesAndLocalUntil()
        {
            // No time zone is set here, so the start, the end and UNTIL are floating local times.
            AppointmentItem oCalendar = new AppointmentItem
            {
                Subject = "Stand-up",
                Start = new DateTime(2026, 12, 14, 9, 0, 0),
                End = new DateTime(2026, 12, 14, 9, 15, 0),
                ClipStart = new DateTime(2026, 12, 14),
                ClipEnd = new DateTime(2027, 1, 29),
                RecurrenceType = 1,
                RecurrenceState = Blob(0x200A, 0, 1440, END_BY, 34)
            };
            m_oMethods.setRecuurence(oCalendar);

            m_oMethods.CreateIcsFile(ref oCalendar, Path.GetTempPath());

            string sIcs = File.ReadAllText(oCalendar.ICSPath);
            Assert.DoesNotContain("VTIMEZONE", sIcs);
            Assert.Contains("\r\nDTSTART:20261214T090000\r\n", sIcs);
            // ClipEnd 2027-01-29 plus the start time 09:00 gives a local UNTIL without 'Z'.
            Assert.Contains("\r\nRRULE:FREQ=DAILY;INTERVAL=1;UNTIL=20270129T090000\r\n", sIcs);

            // every weekday: pattern type 1 (week), Monday to Friday (mask 0x3E)
            oCalendar.RecurrenceState = Blob(0x200A, 1, 1, END_BY, 34, 0x3E);
            m_oMethods.setRecuurence(oCalendar);
            m_oMethods.CreateIcsFile(ref oCalendar, Path.GetTempPath());
            // The every-weekday pattern yields no INTERVAL and a fixed Monday-to-Friday BYDAY
            // after UNTIL.
            Assert.Contains("\r\nRRULE:FREQ=DAILY;UNTIL=20270129T090000;BYDAY=MO,TU,WE,TH,FR\r\n", File.ReadAllText(oCalendar.ICSPath));
        }

        [Fact]
        public void IcsFile_FolderThatCannotBeMadeLeavesNoPath()
        {
            // GetTempFileName creates a file, so a folder cannot be made at that path and ICSPath
            // stays null.
            string sFile = Path.GetTempFileName();
            AppointmentItem oCalendar = ChennaiWeeklyAppointment();

            m_oMethods.CreateIcsFile(ref oCalendar, sFile);

            Assert.Null(oCalendar.ICSPath);
        }
    }
}
