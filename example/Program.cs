using System;
using System.IO;
using TORTEZA.SysMessagingItems;
using TORTEZA.SysReader2Helper;

namespace SysReader2Helper.Example
{
    /// <summary>
    /// Reads an appointment as the OLM reader does: its time zone and recurrence are decoded,
    /// then it is written as an ICS file in the folder given on the command line.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] p_args)
        {
            if (p_args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono SysReader2Helper.Example.exe ICS_FOLDER");
                return 2;
            }
            AppointmentItem oCalendar = new AppointmentItem();
            oCalendar.Subject = "Project review";
            oCalendar.Start = new DateTime(2026, 12, 14, 10, 0, 0);
            oCalendar.End = new DateTime(2026, 12, 14, 11, 0, 0);
            oCalendar.ClipStart = oCalendar.Start.Date;
            oCalendar.TimeZone = "(GMT+05:30) Chennai, Kolkata, Mumbai, New Delhi";
            // weekly, every week on Monday and Wednesday (mask 0x0A), ending after 10 occurrences (0x2022)
            oCalendar.RecurrenceType = 2;
            oCalendar.RecurrenceState = "043004300B20010000000000000001000000000000000A000000222000000A00000000000000";

            SysReader2CommanMethods oMethods = new SysReader2CommanMethods();
            oMethods.setTimeZone(ref oCalendar);
            oMethods.setRecuurence(oCalendar);
            oMethods.CreateIcsFile(ref oCalendar, p_args[0]);
            if (oCalendar.ICSPath == null)
            {
                Console.Error.WriteLine("no ICS file was written: see the log in " + Path.GetTempPath());
                return 1;
            }
            Console.WriteLine(oCalendar.ICSPath);
            Console.Write(File.ReadAllText(oCalendar.ICSPath));
            return 0;
        }
    }
}
