/*
 * Names site setting entries as enum members. With no explicit values they number from zero in
 * declaration order, so inserting or reordering members shifts every later value.
 */
namespace CaldaBex.Common
{
    public enum SettingConfigValue
    {
        Name,
        Intro,
        Logo,
        Theme,
        TopicVerify,
        ReplyVerify,
        TopicMinLength,
        TopicContentMinLength,
        ReplyContentMinLength,
        TopicPageSize,
        ReplyPageSize,
        GlobalLastNumber,
        TopicPostPoints,
        EditTimeHours,
        MailServerHost,
        MailServerPort,
        MailServerUid,
        MailServerPwd,
        MailServerFrom,
        RegMailContent,
        RegPostMinute,
    }
}
