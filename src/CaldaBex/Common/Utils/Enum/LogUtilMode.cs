/*
 * Lists log destinations (file, database or console), numbered from zero.
 */
namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// 日志写入模式
    /// </summary>
    public enum LogUtilMode
    {
        File,
        Database,
        Console,
    }
}
