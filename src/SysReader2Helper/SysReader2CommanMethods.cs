/*
 * Turns message items into scan settings, date-filter decisions, ICS files, time zone fields and
 * recurrence objects. The main path starts in setRecuurence, which picks an appointment or a task
 * by its runtime type name and hex-decodes its RecurrenceState into bytes. Those bytes go to one
 * of four parsers (daily, weekly, monthly, yearly), and each walks the byte layout with a running
 * offset to fill a pattern object that is attached to the item through a Recurrence. The parsers
 * share helpers that turn bit masks into lists of day indexes and turn small numbers into enums.
 * Errors are either logged through the shared static logger or swallowed, so callers see fields
 * left unchanged or set to null rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.ServiceProcess;
using System.Timers;
using System.IO;
using TORTEZA.SysMessagingItems;
using TORTEZA.ICSWriter;
using Logger;
using TORTEZA.MailExaminerCommon;

namespace TORTEZA.SysReader2Helper
{
    public class SysReader2CommanMethods
    {
        /// <summary>
        /// Static, so every instance shares one logger; the methods that log pass CLASS_NAME and
        /// their own name as the source of the error.
        /// </summary>
        public static ExceptionLogger m_objLogFile = new ExceptionLogger("");
        /// <summary>
        /// Source label sent with each logged error from this class.
        /// </summary>
        String CLASS_NAME = "SysReader2CommanMethods";
        /// <summary>
        /// updates the ICS path for given calendar item if ICS folder is provided.
        /// </summary>
        public void CreateIcsFile(ref AppointmentItem p_oCalendar,string p_sFolderPath)
        {
            // Any failure while creating the folder or generating the ICS text is swallowed
            // without logging, and ICSPath keeps its previous value.
            try
            {
                // The folder is created on demand so the converter can write into it;
                // CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(p_sFolderPath))
                {
                    Directory.CreateDirectory(p_sFolderPath);
                }
                ConvertToICS conv = new ConvertToICS(p_oCalendar);
                // The item's ICSPath is replaced with whatever path CreateICSText returns for the
                // given folder.
                p_oCalendar.ICSPath = conv.CreateICSText(p_sFolderPath);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Builds a fresh scanObject and always replaces the ref argument, so any flags set on it
        /// before the call are lost. With bChkAll all seven type flags are set. Otherwise each bCkh
        /// flag is copied over on its own, and flags not set here keep the defaults of a new
        /// scanObject.
        /// </summary>
        public void GetScanObject(CheckItemType p_oChkItemType, ref scanObject p_scanObj)
        {
            p_scanObj = new scanObject();
            if (p_oChkItemType != null)
            {
                if (p_oChkItemType.bChkAll)
                {
                    p_scanObj.m_bMail = true;
                    p_scanObj.m_bCalendar = true;
                    p_scanObj.m_bContact = true;
                    p_scanObj.m_bTask = true;
                    p_scanObj.m_bJournal = true;
                    p_scanObj.m_bNote = true;
                    p_scanObj.m_bDistList = true;
                }
                else
                {
                    if (p_oChkItemType.bCkhMail)
                    {
                        p_scanObj.m_bMail = true;
                    }
                    if (p_oChkItemType.bCkhCalendar)
                    {
                        p_scanObj.m_bCalendar = true;
                    }
                    if (p_oChkItemType.bCkhContact)
                    {
                        p_scanObj.m_bContact = true;
                    }
                    if (p_oChkItemType.bCkhTask)
                    {
                        p_scanObj.m_bTask = true;
                    }
                    if (p_oChkItemType.bCkhJournal)
                    {
                        p_scanObj.m_bJournal = true;
                    }
                    if (p_oChkItemType.bCkhNote)
                    {
                        p_scanObj.m_bNote = true;
                    }
                    if (p_oChkItemType.bCkhDistList)
                    {
                        p_scanObj.m_bDistList = true;
                    }
                }
            }
            else
            {
                // No choice object given: only mail is scanned.
                p_scanObj.m_bMail = true;
            }
        }
        /// <summary>
        /// Decides whether one item falls inside the date window set for its type and writes the
        /// answer into p_bRetVal. Notes are cast to Mail, and appointments and tasks to their own
        /// types, each with its own From/To pair. Other item types leave p_bRetVal untouched. An
        /// exception, such as a failed cast, is logged and leaves p_bRetVal as it was at that
        /// point.
        /// </summary>
        public void applyFilter(ref Boolean p_bRetVal, GetParams p_objGetParams, object p_obj, MailItemType p_objMailItemType)
        {
            // Stays at default(DateTime), which equals DateTime.MinValue, when an item has neither
            // a usable received date nor a usable sent date. Because From is not MinValue by the
            // time of the range check, such items fall outside the window and get false.
            DateTime dtRcdsentDate = new DateTime();
            try
            {
                Boolean bFilterEnable = false;

                // Each case returns early with true when its window is incomplete; otherwise it
                // falls through to the range check and the break.
                switch (p_objMailItemType)
                {
                    case MailItemType.Note:
                        {
                            Mail oItem = (Mail)p_obj;
                            // A window missing either bound turns filtering off for this type, so
                            // every item passes.
                            if (p_objGetParams.ObjectFilter.ObjDateMailFrom == DateTime.MinValue ||
                               p_objGetParams.ObjectFilter.ObjDateMailTo == DateTime.MinValue)
                            {
                                p_bRetVal = true;
                                return;
                            }

                            // The received time wins over the sent time. Both MinValue and the
                            // far-future date parsed here count as no value. DateTime.Parse reads
                            // this literal using the current culture's date format.
                            if (oItem.ReceivedDateTime != DateTime.MinValue && oItem.ReceivedDateTime != DateTime.Parse("1/1/4500 12:00:00 AM"))
                            {
                                dtRcdsentDate = oItem.ReceivedDateTime;
                            }
                            else if (oItem.SentOn != DateTime.MinValue && oItem.SentOn != DateTime.Parse("1/1/4500 12:00:00 AM"))
                            {
                                dtRcdsentDate = oItem.SentOn;
                            }
                            oItem = null;
                            // Both bounds are inclusive, so an item dated exactly at From or To
                            // passes.
                            if (p_objGetParams.ObjectFilter.ObjDateMailFrom <= dtRcdsentDate && dtRcdsentDate <= p_objGetParams.ObjectFilter.ObjDateMailTo)
                            {
                                p_bRetVal = true;
                            }
                            else
                            {
                                p_bRetVal = false;
                            }
                        }
                        break;
                    case MailItemType.Appointment:
                        {
                            // Same rule as for notes, using ReceivedTime and the calendar window.
                            AppointmentItem oItem = (AppointmentItem)p_obj;
                            if (p_objGetParams.ObjectFilter.ObjDateCalFrom == DateTime.MinValue ||
                               p_objGetParams.ObjectFilter.ObjDateCalTo == DateTime.MinValue)
                            {
                                p_bRetVal = true;
                                return;
                            }

                            if (oItem.ReceivedTime != DateTime.MinValue && oItem.ReceivedTime != DateTime.Parse("1/1/4500 12:00:00 AM"))
                            {
                                dtRcdsentDate = oItem.ReceivedTime;
                            }
                            else if (oItem.SentOn != DateTime.MinValue && oItem.SentOn != DateTime.Parse("1/1/4500 12:00:00 AM"))
                            {
                                dtRcdsentDate = oItem.SentOn;
                            }
                            oItem = null;
                            if (p_objGetParams.ObjectFilter.ObjDateCalFrom <= dtRcdsentDate && dtRcdsentDate <= p_objGetParams.ObjectFilter.ObjDateCalTo)
                            {
                                p_bRetVal = true;
                            }
                            else
                            {
                                p_bRetVal = false;
                            }
                        }
                        break;
                    case MailItemType.Task:
                        {
                            // Same rule again, using the task window.
                            TaskItem oItem = (TaskItem)p_obj;
                            if (p_objGetParams.ObjectFilter.ObjDateTaskFrom == DateTime.MinValue ||
                               p_objGetParams.ObjectFilter.ObjDateTaskTo == DateTime.MinValue)
                            {
                                p_bRetVal = true;
                                return;
                            }
                            if (oItem.ReceivedTime != DateTime.MinValue && oItem.ReceivedTime != DateTime.Parse("1/1/4500 12:00:00 AM"))
                            {
                                dtRcdsentDate = oItem.ReceivedTime;
                            }
                            else if (oItem.SentOn != DateTime.MinValue && oItem.SentOn != DateTime.Parse("1/1/4500 12:00:00 AM"))
                            {
                                dtRcdsentDate = oItem.SentOn;
                            }
                            oItem = null;
                            if (p_objGetParams.ObjectFilter.ObjDateTaskFrom <= dtRcdsentDate && dtRcdsentDate <= p_objGetParams.ObjectFilter.ObjDateTaskTo)
                            {
                                p_bRetVal = true;
                            }
                            else
                            {
                                p_bRetVal = false;
                            }
                        }
                        break;
                }                
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, "applyFilter", ex);
            }
        }

        /// <summary>
        /// Splits a TimeZone text into a name and an offset. The name is the text after the first
        /// ')' and is stored in TimeZone, StartTimeZone and EndTimeZone. The offset is the text
        /// from index 4 up to that ')', with its colons removed, and is stored in both offset
        /// fields. Example: "(GMT+05:30) Name" has ')' at index 10, so the name becomes " Name"
        /// with its leading space, and Substring(4, 6) gives "+05:30", which is stored as "+0530".
        /// </summary>
        public void setTimeZone(ref AppointmentItem p_oCalendar)
        {
            try
            {
                string tz = null;
                string time_zone = null;
                string offset = null;
                // An empty or null TimeZone leaves every field untouched.
                if (!string.IsNullOrEmpty(p_oCalendar.TimeZone))
                {
                    try
                    {
                        int position = -1;
                        time_zone = p_oCalendar.TimeZone;
                        if (time_zone.Contains(")"))
                        {
                            position = time_zone.IndexOf(")");
                        }
                        // Without a ')' the position stays -1, so the name fields are skipped. The
                        // Substring below then gets a negative length and throws, and the inner
                        // catch skips the offset fields as well.
                        if (position != -1)
                        {
                            tz = time_zone.Substring(position + 1);
                            p_oCalendar.TimeZone = tz;
                            p_oCalendar.StartTimeZone = tz;
                            p_oCalendar.EndTimeZone = tz;
                        }
                        // Cut from index 4 up to, but not including, the ')'. A text whose ')' is
                        // before index 4 throws here and leaves both offset fields unchanged.
                        offset = time_zone.Substring(4, position - 4);
                        if (offset.Contains(":"))
                        {
                            offset = offset.Replace(":", "");
                        }
                        p_oCalendar.StartTimeZoneOffset = offset;
                        p_oCalendar.EndTimeZoneOffset = offset;
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                        tz = null;
                        time_zone = null;
                        offset = null;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Dispatches on the lower-cased full name of the runtime type. Only objects whose exact
        /// class is AppointmentItem or TaskItem in TORTEZA.SysMessagingItems get their recurrence
        /// parsed; any other type, including a derived class with a different name, is ignored.
        /// </summary>
        public void setRecuurence(GenericMessageItem p_oGeneric)
        {
            try
            {
                // Matching on the type name text means renaming or moving either class would
                // quietly stop its recurrence from being parsed.
                switch (p_oGeneric.GetType().ToString().ToLower())
                {
                    case "torteza.sysmessagingitems.appointmentitem":
                        recCalender(p_oGeneric);
                        break;
                    case "torteza.sysmessagingitems.taskitem":
                        recTask(p_oGeneric);
                        break;
                }
            }
            catch (Exception f_oEx)
            {
                m_objLogFile.LogError(CLASS_NAME, "setRecuurence", f_oEx);
            }
        }
        /// <summary>
        /// Builds a Recurrence for a task. The hex text in RecurrenceState becomes bytes,
        /// setTaskRecType derives RecurrenceType from them, and the matching parser fills a pattern
        /// object that is attached as ObjectRecurrence. Task types are numbered 0 to 3 here, unlike
        /// the 1 to 4 used for appointments. A failed cast or other error is logged and leaves
        /// ObjectRecurrence as it was.
        /// </summary>
        private void recTask(GenericMessageItem p_oGeneric)
        {
            Recurrence RecObject = null;
            byte[] recData = null;
            TaskItem p_oTask = null;
            try
            {
                RecObject = new Recurrence();
                p_oTask = (TaskItem)p_oGeneric;
                if (!string.IsNullOrEmpty(p_oTask.RecurrenceState))
                {
                    // SoapHexBinary.Parse turns a hex string into bytes, two hex digits per byte.
                    // With an empty RecurrenceState recData stays null; each parser then throws on
                    // its first read and deals with it in its own catch.
                    recData = SoapHexBinary.Parse(p_oTask.RecurrenceState).Value;
                }
                // Must run before the switch, because the switch reads the RecurrenceType this
                // call writes.
                setTaskRecType(recData, ref p_oTask);

                // A task has no clip range, so DueDate is used as the start, and for the yearly
                // case DueDate and EndDate are passed in place of the clip dates.
                RecObject.RecurrenceStartDate = p_oTask.DueDate;
                RecObject.RecurreneType = p_oTask.RecurrenceType.ToString();
                // A type outside 0 to 3 matches no case, and ObjectRecurrence is left as it was.
                switch (p_oTask.RecurrenceType)
                {
                    case 0://-daily
                        RecObject.RecurrencePattern = RecType.Daily;
                        Daily oDaily = new Daily();
                        setDailyRec(recData, ref oDaily);
                        recData = null;
                        RecObject.DailyRecurrence = oDaily;
                        p_oTask.ObjectRecurrence = RecObject;
                        break;
                    case 1://-weekly
                        RecObject.RecurrencePattern = RecType.Weekly;
                        Weekly oWeek = new Weekly();
                        setWeeklyRec(recData, ref oWeek);
                        recData = null;
                        RecObject.WeeklyRecurrence = oWeek;
                        p_oTask.ObjectRecurrence = RecObject;
                        break;
                    case 2://-monthly
                        RecObject.RecurrencePattern = RecType.Monthly;
                        Monthly oMonth = new Monthly();
                        setMonthlyRec(recData, ref oMonth);
                        RecObject.MonthlyRecurrence = oMonth;
                        p_oTask.ObjectRecurrence = RecObject;
                        break;
                    case 3://-yearly
                        RecObject.RecurrencePattern = RecType.Yearly;
                        Yearly oYear = new Yearly();
                        // The yearly parser needs the start date because it takes the month of
                        // year from the date rather than from the blob.
                        setYearlyRec(recData, ref oYear, p_oTask.DueDate, p_oTask.EndDate);
                        RecObject.YearlyRecurrence = oYear;
                        p_oTask.ObjectRecurrence = RecObject;
                        break;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, "recTask", ex);
            }
            p_oGeneric = p_oTask;
            RecObject = null;
            recData = null;
            p_oTask = null;
        }
        /// <summary>
        /// Reads the first four 16-bit values of the recurrence blob; the first two only move the
        /// offset forward. The fourth value becomes RecurrenceType directly, but if the third is
        /// 8202, 8203, 8204 or 8205 it is replaced by 0, 1, 2 or 3. Other third values keep the
        /// fourth as read. A null or too-short blob throws inside the try, and that is swallowed,
        /// leaving RecurrenceType unchanged.
        /// </summary>
        private void setTaskRecType(byte[] p_oData, ref TaskItem f_oTaskItem)
        {
            string ptrn = null;
            int curPos = 0;
            try
            {
                // BitConverter reads using the host's byte order; each read moves pos forward by
                // the size of the value read.
                Int16 ver = System.BitConverter.ToInt16(p_oData, curPos);
                curPos += 2;

                Int16 writerVersion = System.BitConverter.ToInt16(p_oData, curPos);
                curPos += 2;

                Int16 ptr = System.BitConverter.ToInt16(p_oData, curPos);
                ptrn = ptr.ToString();
                curPos += 2;

                Int16 type = System.BitConverter.ToInt16(p_oData, curPos);
                f_oTaskItem.RecurrenceType = type;
                switch (ptrn)
                {
                    case "8202":
                        f_oTaskItem.RecurrenceType = 0;
                        break;
                    case "8203":
                        f_oTaskItem.RecurrenceType = 1;
                        break;
                    case "8204":
                        f_oTaskItem.RecurrenceType = 2;
                        break;
                    case "8205":
                        f_oTaskItem.RecurrenceType = 3;
                        break;
                }
            }
            catch (Exception ex)
            {
            }
            ptrn = null;
        }

        /// <summary>
        /// Same flow as recTask, but for appointments. Duration, the type text and valid clip dates
        /// are copied into the Recurrence first, and then a RecurrenceType of 1 to 4 selects daily,
        /// weekly, monthly or yearly parsing. Here RecurrenceType comes from the item itself, not
        /// from the blob. Zero, negative or larger values leave RecurrenceObject untouched.
        /// </summary>
        private void recCalender(GenericMessageItem p_oGeneric)
        {
            Recurrence RecObject = null;
            byte[] recData = null;
            AppointmentItem p_oCalendar = null;
            try
            {
                RecObject = new Recurrence();
                p_oCalendar = (AppointmentItem)p_oGeneric;
                RecObject.Duration = p_oCalendar.Duration;
                RecObject.RecurreneType = p_oCalendar.RecurrenceType.ToString();
                // A ClipStart equal to the far-future literal or to MinValue counts as absent and
                // leaves RecurrenceStartDate at its default.
                if (p_oCalendar.ClipStart != DateTime.Parse("1/1/4500 12:00:00 AM") && p_oCalendar.ClipStart != DateTime.MinValue)
                {
                    RecObject.RecurrenceStartDate = p_oCalendar.ClipStart;
                }
                if (p_oCalendar.ClipEnd != DateTime.Parse("1/1/4500 12:00:00 AM") && p_oCalendar.ClipStart != DateTime.MinValue)
                {
                    RecObject.RecurrenceEndDate = p_oCalendar.ClipEnd;
                }
                if (!string.IsNullOrEmpty(p_oCalendar.RecurrenceState))
                {
                    recData = SoapHexBinary.Parse(p_oCalendar.RecurrenceState).Value;
                }
                // Zero or negative types are rejected before the switch; they would match no case
                // anyway.
                if (p_oCalendar.RecurrenceType > 0)
                {
                    switch (p_oCalendar.RecurrenceType)
                    {
                        case 1://-daily
                            RecObject.RecurrencePattern = RecType.Daily;
                            Daily oDaily = new Daily();
                            setDailyRec(recData, ref oDaily);
                            recData = null;
                            RecObject.DailyRecurrence = oDaily;
                            p_oCalendar.RecurrenceObject = RecObject;
                            break;
                        case 2://-weekly
                            RecObject.RecurrencePattern = RecType.Weekly;
                            Weekly oWeek = new Weekly();
                            setWeeklyRec(recData, ref oWeek);
                            recData = null;
                            RecObject.WeeklyRecurrence = oWeek;
                            p_oCalendar.RecurrenceObject = RecObject;
                            break;
                        case 3://-monthly
                            RecObject.RecurrencePattern = RecType.Monthly;
                            Monthly oMonth = new Monthly();
                            setMonthlyRec(recData, ref oMonth);
                            RecObject.MonthlyRecurrence = oMonth;
                            p_oCalendar.RecurrenceObject = RecObject;
                            break;
                        case 4://-yearly
                            RecObject.RecurrencePattern = RecType.Yearly;
                            Yearly oYear = new Yearly();
                            // Only ClipStart is used by the yearly parser, to derive the month of
                            // year.
                            setYearlyRec(recData, ref oYear, p_oCalendar.ClipStart, p_oCalendar.ClipEnd);
                            RecObject.YearlyRecurrence = oYear;
                            p_oCalendar.RecurrenceObject = RecObject;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, "recCalender", ex);
            }
            p_oGeneric = p_oCalendar;
            RecObject = null;
            recData = null;
            p_oCalendar = null;
        }
        /// <summary>
        /// Maps a day bit mask to a WeekDays value. The single bits 1 to 64 run from Sunday to
        /// Saturday; 62 is the sum of the Monday to Friday bits, 65 the sum of Sunday and Saturday,
        /// and 127 the sum of all seven. Any other mask, such as Monday plus Wednesday (10), leaves
        /// p_oDay unchanged, and setYearlyRec passes it in as WeekDays.None.
        /// </summary>
        private void setDayValue(int p_iDay, ref WeekDays p_oDay)
        {
            try
            {
                switch (p_iDay)
                {
                    case 1:
                        p_oDay = WeekDays.Sunday;
                        break;
                    case 2:
                        p_oDay = WeekDays.Monday;
                        break;
                    case 4:
                        p_oDay = WeekDays.Tuesday;
                        break;
                    case 8:
                        p_oDay = WeekDays.Wednesday;
                        break;
                    case 16:
                        p_oDay = WeekDays.Thursday;
                        break;
                    case 32:
                        p_oDay = WeekDays.Friday;
                        break;
                    case 64:
                        p_oDay = WeekDays.Saturday;
                        break;
                    case 62:
                        p_oDay = WeekDays.WeekDay;
                        break;
                    case 65:
                        p_oDay = WeekDays.WeekendDay;
                        break;
                    case 127:
                        p_oDay = WeekDays.Day;
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Week ordinals 1 to 4 map to First through Fourth and 5 maps to Last. Other values leave
        /// p_objWeek unchanged, so the caller's None stays.
        /// </summary>
        private void setWeekValue(int p_iWeek, ref Weeks p_objWeek)
        {
            try
            {
                switch (p_iWeek)
                {
                    case 1:
                        p_objWeek = Weeks.First;
                        break;
                    case 2:
                        p_objWeek = Weeks.Second;
                        break;
                    case 3:
                        p_objWeek = Weeks.Third;
                        break;
                    case 4:
                        p_objWeek = Weeks.Fourth;
                        break;
                    case 5:
                        p_objWeek = Weeks.Last;
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Takes the month number as text without a leading zero; "03" or "13" leaves p_oMonth
        /// unchanged.
        /// </summary>
        private void setMonthValue(string p_sMonth, ref Months p_oMonth)
        {
            try
            {
                switch (p_sMonth)
                {
                    case "1":
                        p_oMonth = Months.January;
                        break;
                    case "2":
                        p_oMonth = Months.February;
                        break;
                    case "3":
                        p_oMonth = Months.March;
                        break;
                    case "4":
                        p_oMonth = Months.April;
                        break;
                    case "5":
                        p_oMonth = Months.May;
                        break;
                    case "6":
                        p_oMonth = Months.June;
                        break;
                    case "7":
                        p_oMonth = Months.July;
                        break;
                    case "8":
                        p_oMonth = Months.August;
                        break;
                    case "9":
                        p_oMonth = Months.September;
                        break;
                    case "10":
                        p_oMonth = Months.October;
                        break;
                    case "11":
                        p_oMonth = Months.November;
                        break;
                    case "12":
                        p_oMonth = Months.December;
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Returns 32 characters in which index i is '1' exactly when bit i of p_iNum is set,
        /// lowest bit first. The loop fills the array from the highest bit down (position 31 - i),
        /// and the Reverse flips it, so 10 (binary 1010) gives "0101" followed by 28 zeros. Bit 31
        /// is tested with 1 &lt;&lt; 31, so negative numbers are handled the same way.
        /// </summary>
        private char[] GetIntBinaryString(int p_iNum)
        {
            char[] b = new char[32];
            int pos = 31;
            int i = 0;
            try
            {
                while (i < 32)
                {
                    if ((p_iNum & (1 << i)) != 0)
                    {
                        b[pos] = '1';
                    }
                    else
                    {
                        b[pos] = '0';
                    }
                    pos--;
                    i++;
                }
                Array.Reverse(b);
            }
            catch (Exception ex)
            {
            }
            return b;
        }
        /// <summary>
        /// Appends each index that holds '1' plus a ';' to p_sPattern, then cuts off the last ';'.
        /// For the array of 10 with a null start this gives "1;3", since joining onto null behaves
        /// like joining onto an empty string. If no '1' is found, LastIndexOf on null, or
        /// Remove(-1) on an empty string, throws. The exception is swallowed and the start value is
        /// kept.
        /// </summary>
        private void setWeek_day(char[] p_oArray, ref string p_sPattern)
        {
            try
            {
                for (int i = 0; i < p_oArray.Length; i++)
                {
                    if (p_oArray[i] == '1')
                    {
                        p_sPattern = p_sPattern + i.ToString() + ";";
                    }
                }
                int position = p_sPattern.LastIndexOf(";");
                p_sPattern = p_sPattern.Remove(position);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Turns a day mask into a ';'-separated list of the indexes of its set bits; for example,
        /// 42 (bits 1, 3 and 5) becomes "1;3;5". Both callers pass in null, so a mask of 0 comes
        /// back as null.
        /// </summary>
        private void getWeeklyPattern(int p_iPattern, ref string p_sPattern)
        {
            try
            {
                char[] pattern = GetIntBinaryString(p_iPattern);
                setWeek_day(pattern, ref p_sPattern);
                pattern = null;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Parses a monthly blob at fixed offsets. First come five 16-bit values (bytes 0 to 9),
        /// then the 32-bit first date, period and regenerate flag (bytes 10 to 21). A pattern type
        /// of 2 is followed by one 32-bit day of month; any other type is followed by a 32-bit day
        /// mask and a 32-bit week ordinal. Last come a 4-byte end condition and a 32-bit occurrence
        /// count. Any exception is logged and the caller's Monthly is set to null, which the caller
        /// then stores on the Recurrence.
        /// </summary>
        private void setMonthlyRec(byte[] p_oData, ref Monthly p_oMonthly)
        {
            string ctrl_ptrn = null;
            Int32 iperiod = -1;
            Int32 iregen = 0;
            string end_cond_ptrn = null;
            int end_after = -1;
            int day_of_mnts = -1;
            string wek_day = null;
            int pos = 0;
            byte[] lonbits = null;
            string[] arr = null;
            try
            {
                // The version values are read only to move past them.
                Int16 ver = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int16 writerVersion = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int16 recurFrequency = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int16 ptrn = System.BitConverter.ToInt16(p_oData, pos);
                ctrl_ptrn = ptrn.ToString();
                pos += 2;
                Int16 calendarType = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int32 firstDateTime = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;

                // Period and regenerate flag sit at the same offsets in all four layouts.
                iperiod = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;
                iregen = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;

                // Type 2 holds a fixed day number; for example, 15 gives DayOfMonth "15".
                if (ctrl_ptrn.Equals("2"))
                {
                    day_of_mnts = System.BitConverter.ToInt32(p_oData, pos);
                    pos += 4;
                    p_oMonthly.RecSubType = RecSubType.Like;
                    p_oMonthly.DayOfMonth = day_of_mnts.ToString();
                }
                else
                {
                    // Day mask followed by week ordinal. The raw mask and the ordinal are both
                    // kept, next to the combined text built below.
                    Int32 day = System.BitConverter.ToInt32(p_oData, pos);
                    pos += 4;
                    Int32 week = System.BitConverter.ToInt32(p_oData, pos);
                    pos += 4;
                    p_oMonthly.Week = week;
                    string pattern = null;
                    p_oMonthly.RecSubType = RecSubType.Each;
                    // A mask of 0 gives a null pattern, so Contains throws and the whole parse
                    // goes to the catch.
                    getWeeklyPattern(day, ref pattern);
                    p_oMonthly.WeekDaysInNumber = day;
                    // Each day index gets the week ordinal as a prefix: week 2 with pattern "1;3"
                    // gives "2.1;2.3", and a single day "5" gives "2.5".
                    if (pattern.Contains(";"))
                    {
                        arr = pattern.Split(';');
                        foreach (string wkAry in arr)
                        {
                            wek_day += week.ToString() + "." + wkAry + ";";
                        }
                        int position = wek_day.LastIndexOf(";");
                        wek_day = wek_day.Remove(position);
                    }
                    else
                    {
                        wek_day = wek_day + week.ToString() + "." + pattern;
                    }
                    p_oMonthly.Week_Day = wek_day;
                }
                // The end condition is read as 4 bytes, reversed and hex-formatted so it can be
                // compared with the 8-digit strings below. Stored bytes 23 20 00 00 reverse to 00
                // 00 20 23, format as "00-00-20-23", and become "00002023" once the dashes are
                // removed. If fewer than 4 bytes remain, the copy throws and is swallowed, pos
                // does not move, and the count read that follows fails and sends the parse to the
                // catch.
                lonbits = new byte[4];
                try
                {
                    Array.Copy(p_oData, pos, lonbits, 0, 4);
                    Array.Reverse(lonbits);
                    pos += 4;
                }
                catch (Exception ex)
                {
                }
                end_cond_ptrn = BitConverter.ToString(lonbits);
                lonbits = null;
                if (end_cond_ptrn.Contains("-"))
                {
                    end_cond_ptrn = end_cond_ptrn.Replace("-", "");
                }
                end_after = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;
                // A stored value of -1 leaves Interval, and below it Occurrence, as they were.
                if (iperiod != -1)
                {
                    p_oMonthly.Interval = iperiod;
                }
                if (end_after != -1)
                {
                    p_oMonthly.Occurrence = end_after;
                }
                // All three end flags are cleared first, so exactly one is set for a known
                // condition and none for an unknown one.
                p_oMonthly.NoEndDate = false;
                p_oMonthly.EndAfter = false;
                p_oMonthly.EndBy = false;
                switch (end_cond_ptrn)
                {
                    case "00002023":
                        p_oMonthly.NoEndDate = true;
                        break;
                    case "00002022":
                        p_oMonthly.EndAfter = true;
                        break;
                    case "00002021":
                        p_oMonthly.EndBy = true;
                        break;
                }
                // Only the exact value 1 turns regeneration on; any other number turns it off.
                if (iregen == 1)
                {
                    p_oMonthly.RegenerateNewTask = true;
                }
                else
                {
                    p_oMonthly.RegenerateNewTask = false;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, "setMonthlyRec", ex);
                p_oMonthly = null;
            }
            finally
            {
                lonbits = null;
                arr = null;
                wek_day = null;
                ctrl_ptrn = null;
                end_cond_ptrn = null;
            }
        }
        /// <summary>
        /// Parses a daily blob with the same header layout as the monthly one, except that the
        /// 16-bit value at byte 6 is read as everyWeekDay, and any nonzero value sets EveryWeekDay.
        /// Interval is the period divided by 1440 using integer division, so 2880 gives 2 and 1439
        /// gives 0. After the header the blob may or may not hold a day mask before the end
        /// condition; the check below tells the two cases apart. Errors are logged and the caller
        /// gets a null Daily.
        /// </summary>
        private void setDailyRec(byte[] p_oData, ref Daily p_oDaily)
        {
            int everyWeekDay = 0;
            Int32 iperiod = -1;
            Int32 iregen = 0;
            string end_cond_ptrn = null;
            int end_after = -1;
            int pos = 0;
            byte[] lonbits = null;
            try
            {
                Int16 ver = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int16 writerVersion = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int16 ptr = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                // This slot holds the pattern type in the monthly and yearly layouts.
                everyWeekDay = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int16 calendarType = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int32 firstDateTime = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;
                iperiod = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;
                iregen = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;
                // Read as a possible day mask, but it may instead be the start of the end
                // condition.
                int dayMask = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;

                // 8225, 8226 and 8227 are 0x2021 to 0x2023, the same numbers as the end-condition
                // strings matched below. If the value read here is one of them, pos steps back 4
                // so the same bytes are read again as the end condition; any other value is kept
                // as WeekDaysInNumber.
                if (dayMask == 8225 || dayMask == 8226 || dayMask == 8227)
                {
                    pos = pos - 4;
                }
                else
                {
                    p_oDaily.WeekDaysInNumber = dayMask;
                }

                lonbits = new byte[4];
                try
                {
                    Array.Copy(p_oData, pos, lonbits, 0, 4);
                    Array.Reverse(lonbits);
                }
                catch (Exception ex)
                {
                }
                if (lonbits != null)
                {
                    end_cond_ptrn = BitConverter.ToString(lonbits);
                }
                pos += 4;
                lonbits = null;

                if (end_cond_ptrn.Contains("-"))
                {
                    end_cond_ptrn = end_cond_ptrn.Replace("-", "");
                }
                // The occurrence count follows the end condition directly.
                end_after = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;
                if (iperiod != -1)
                {
                    // Integer division: 4320 gives 3.
                    p_oDaily.Interval = iperiod / 1440;
                }
                if (end_after != -1)
                {
                    p_oDaily.Occurrence = end_after;
                }
                p_oDaily.NoEndDate = false;
                p_oDaily.EndAfter = false;
                p_oDaily.EndBy = false;
                switch (end_cond_ptrn)
                {
                    case "00002023":
                        p_oDaily.NoEndDate = true;
                        break;
                    case "00002022":
                        p_oDaily.EndAfter = true;
                        break;
                    case "00002021":
                        p_oDaily.EndBy = true;
                        break;
                }

                // Any nonzero value in this 16-bit slot turns EveryWeekDay on.
                if (everyWeekDay == 0)
                {
                    p_oDaily.EveryWeekDay = false;
                }
                else
                {
                    p_oDaily.EveryWeekDay = true;
                }
                if (iregen == 1)
                {
                    p_oDaily.RegenerateNewTask = true;
                }
                else
                {
                    p_oDaily.RegenerateNewTask = false;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, "setDailyRec", ex);
                p_oDaily = null;
            }
            finally
            {
                lonbits = null;
                end_cond_ptrn = null;
            }
        }
        /// <summary>
        /// Parses a weekly blob: the same header as the daily one, then an optional 32-bit day mask
        /// recognised the same way, the 4-byte end condition and a 32-bit occurrence count. The day
        /// mask becomes WeekDays as a list of indexes, so mask 42 gives "1;3;5". Errors are logged
        /// and the caller gets a null Weekly.
        /// </summary>
        private void setWeeklyRec(byte[] p_oData, ref Weekly p_oWeekly)
        {
            Int32 iperiod = -1;
            Int32 iregen = 0;
            string end_cond_ptrn = null;
            int end_after = -1;
            int day_in_nums = -1;
            int pos = 0;
            byte[] lonbits = null;
            string week_ptrn = null;
            Int32 dayMask = 0;
            try
            {
                Int16 ver = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int16 writerVersion = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int16 ptr = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int16 ptrn = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int16 calendarType = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int32 firstDateTime = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;
                iperiod = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;
                iregen = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;

                // Compared against the end-condition numbers below in the same way as in the daily
                // parser.
                dayMask = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;

                if (dayMask == 8225 || dayMask == 8226 || dayMask == 8227)
                {
                    pos = pos - 4;
                }
                else
                {
                    p_oWeekly.WeekDaysInNumber = dayMask;
                }

                day_in_nums = dayMask;

                // Same byte reversal and hex formatting of the end condition as in the monthly
                // parser.
                lonbits = new byte[4];
                try
                {
                    Array.Copy(p_oData, pos, lonbits, 0, 4);
                    Array.Reverse(lonbits);
                }
                catch (Exception ex)
                {
                }
                if (lonbits != null)
                {
                    end_cond_ptrn = BitConverter.ToString(lonbits);
                }
                pos += 4;
                lonbits = null;

                if (end_cond_ptrn.Contains("-"))
                {
                    end_cond_ptrn = end_cond_ptrn.Replace("-", "");
                }

                // The last value read, so pos is not moved on afterwards.
                end_after = System.BitConverter.ToInt32(p_oData, pos);
                week_ptrn = null;
                // A zero mask leaves week_ptrn null, so WeekDays ends up null.
                getWeeklyPattern(day_in_nums, ref week_ptrn);

                if (end_after != -1)
                {
                    p_oWeekly.Occurrence = end_after;
                }

                // How Interval is worked out depends on the regenerate flag. With regeneration it
                // is period / 10800 + 1, so 21600 gives 3 and 5000 gives 1. Without it, the period
                // is used as it stands.
                if (iregen == 1)
                {
                    p_oWeekly.RegenerateNewTask = true;
                    if (iperiod != -1)
                    {
                        p_oWeekly.Interval = (iperiod / 10800) + 1;
                    }
                }
                else
                {
                    p_oWeekly.RegenerateNewTask = false;
                    if (iperiod != -1)
                    {
                        p_oWeekly.Interval = iperiod;
                    }
                }

                p_oWeekly.WeekDays = week_ptrn;
                p_oWeekly.NoEndDate = false;
                p_oWeekly.EndAfter = false;
                p_oWeekly.EndBy = false;
                switch (end_cond_ptrn)
                {
                    case "00002023":
                        p_oWeekly.NoEndDate = true;
                        break;
                    case "00002022":
                        p_oWeekly.EndAfter = true;
                        break;
                    case "00002021":
                        p_oWeekly.EndBy = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, "setWeeklyRec", ex);
                p_oWeekly = null;
            }
            finally
            {
                lonbits = null;
                week_ptrn = null;
                end_cond_ptrn = null;
            }
        }
        /// <summary>
        /// Parses a yearly blob with the monthly layout. Type 2 reads a day of month; any other
        /// type reads a day mask and a week ordinal, which become WeekDaysEnum and WeekEnum through
        /// setDayValue and setWeekValue. The month does not come from the blob but from ClipStart.
        /// Interval is the period divided by 12 using integer division, so 12 gives 1 and 24 gives
        /// 2.
        /// </summary>
        private void setYearlyRec(byte[] p_oData, ref Yearly p_oYearly, DateTime ClipStart, DateTime ClipEnd)
        {
            string ctrl_ptrn = null;
            Int32 iperiod = -1;
            Int32 iregen = 0;
            string end_cond_ptrn = null;
            int end_after = -1;
            int day_of_mnts = -1;
            int pos = 0;
            byte[] lonbits = null;
            string toksplit = null;
            string mntval = null;
            try
            {
                Int16 ver = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int16 writerVersion = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int16 recurFrequency = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int16 ptrn = System.BitConverter.ToInt16(p_oData, pos);
                ctrl_ptrn = ptrn.ToString();
                pos += 2;
                Int16 calendarType = System.BitConverter.ToInt16(p_oData, pos);
                pos += 2;
                Int32 firstDateTime = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;
                iperiod = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;
                iregen = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;
                Months mnth = Months.None;

                // ClipStart is formatted with the invariant culture as M/d/yyyy, and the text
                // before the first '/' is the month number without a leading zero; a start in
                // March gives "3", which setMonthValue turns into Months.March. An absent
                // ClipStart (MinValue or the far-future literal) means MonthOfYearEnum is not
                // assigned here.
                if (ClipStart != DateTime.Parse("1/1/4500 12:00:00 AM") && ClipStart != DateTime.MinValue)
                {
                    int index = -1;
                    mntval = ClipStart.ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    index = mntval.IndexOf(@"/");
                    toksplit = mntval.Substring(0, index);
                    setMonthValue(toksplit, ref mnth);
                    p_oYearly.MonthOfYearEnum = mnth;
                }

                // Type 2 reads a fixed day of month, as in the monthly parser.
                if (ctrl_ptrn.Equals("2"))
                {
                    day_of_mnts = System.BitConverter.ToInt32(p_oData, pos);
                    pos += 4;
                    p_oYearly.RecSubType = RecSubType.Like;
                    p_oYearly.DayOfMonth = day_of_mnts.ToString();
                }
                else
                {
                    int day = System.BitConverter.ToInt32(p_oData, pos);
                    pos += 4;
                    int week = System.BitConverter.ToInt32(p_oData, pos);
                    pos += 4;
                    // Starting from None means an unmapped mask or ordinal, such as Monday plus
                    // Wednesday, leaves the enum at None.
                    Weeks wek = Weeks.None;
                    WeekDays dys = WeekDays.None;
                    setWeekValue(week, ref wek);
                    p_oYearly.WeekEnum = wek;
                    setDayValue(day, ref dys);
                    p_oYearly.WeekDaysEnum = dys;
                    p_oYearly.RecSubType = RecSubType.Each;
                }
                // Same byte reversal and hex formatting of the end condition as in the other
                // parsers.
                lonbits = new byte[4];
                try
                {
                    Array.Copy(p_oData, pos, lonbits, 0, 4);
                    Array.Reverse(lonbits);
                }
                catch (Exception ex)
                {
                }
                if (lonbits != null)
                {
                    end_cond_ptrn = BitConverter.ToString(lonbits);
                }
                pos += 4;
                lonbits = null;

                if (end_cond_ptrn.Contains("-"))
                {
                    end_cond_ptrn = end_cond_ptrn.Replace("-", "");
                }
                // The occurrence count follows the end condition.
                end_after = System.BitConverter.ToInt32(p_oData, pos);
                pos += 4;
                if (iperiod != -1)
                {
                    p_oYearly.Interval = iperiod / 12;
                }
                if (end_after != -1)
                {
                    p_oYearly.Occurrence = end_after;
                }
                p_oYearly.NoEndDate = false;
                p_oYearly.EndAfter = false;
                p_oYearly.EndBy = false;
                switch (end_cond_ptrn)
                {
                    case "00002023":
                        p_oYearly.NoEndDate = true;
                        break;
                    case "00002022":
                        p_oYearly.EndAfter = true;
                        break;
                    case "00002021":
                        p_oYearly.EndBy = true;
                        break;
                }
                // Only the exact value 1 turns regeneration on.
                if (iregen == 1)
                {
                    p_oYearly.RegenerateNewTask = true;
                }
                else
                {
                    p_oYearly.RegenerateNewTask = false;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, "setYearlyRec", ex);
                // On failure the caller receives null, which recCalender or recTask then stores as
                // YearlyRecurrence.
                p_oYearly = null;
            }
            finally
            {
                lonbits = null;
                toksplit = null;
                mntval = null;
                ctrl_ptrn = null;
                end_cond_ptrn = null;
            }
        }


    }

   
}
