/*
 * Names the kinds of mail item as integer codes starting at zero, with Invalid as the default; the
 * serializable attribute lets values cross serialization boundaries.
 */
using System;

namespace TORTEZA.SysReader2Helper
{
    [Serializable]
    public enum MailItemType : int
    {
        Invalid = 0x00,
        Contact = 0x01,
        Appointment = 0x02,
        DistList = 0x03,
        Note = 0x04,
        StickyNote = 0x05,
        Task = 0x06,
        MessageManager = 0x07,
        MicrosoftMigrationStatus = 0x08,
        RuleOrganizer = 0x09,
        RuleMessage = 0x0a,
        ExtendedRuleMessage = 0x0b,
        ConfigurationRssRule = 0x0c,
        Journal = 0x0d
    }
}
