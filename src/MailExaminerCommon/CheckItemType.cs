using System;

namespace TORTEZA.MailExaminerCommon
{
    /// <summary>
    /// The item types the user chose to scan (the field names are spelled as the callers use them).
    /// </summary>
    [Serializable]
    public class CheckItemType
    {
        /// <summary>
        /// When true, GetScanObject selects every type and ignores the single flags.
        /// </summary>
        public bool bChkAll;
        public bool bCkhMail;
        public bool bCkhCalendar;
        public bool bCkhContact;
        public bool bCkhTask;
        public bool bCkhJournal;
        public bool bCkhNote;
        public bool bCkhDistList;
    }

    /// <summary>
    /// Date ranges of the filter: a range whose From or To is DateTime.MinValue is not set.
    /// </summary>
    [Serializable]
    public class ObjectFilter
    {
        /// <summary>
        /// A MinValue in either From or To turns the filter off for that item type. Both ends are
        /// inclusive.
        /// </summary>
        public DateTime ObjDateMailFrom;
        public DateTime ObjDateMailTo;
        public DateTime ObjDateCalFrom;
        public DateTime ObjDateCalTo;
        public DateTime ObjDateTaskFrom;
        public DateTime ObjDateTaskTo;
    }

    /// <summary>
    /// Parameters of a scan.
    /// </summary>
    [Serializable]
    public class GetParams
    {
        public ObjectFilter ObjectFilter = new ObjectFilter();
    }
}
