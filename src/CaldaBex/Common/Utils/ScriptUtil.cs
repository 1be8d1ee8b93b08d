namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// 客户端脚本工具
    /// </summary>
    public static class ScriptUtil
    {
        /// <summary>
        /// 返回上一页的脚本
        /// </summary>
        public static string HistoryBack()
        {
            // The script text has no <script> wrapper; callers embed it.
            return "history.go(-1);";
        }
    }
}
