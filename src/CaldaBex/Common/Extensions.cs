using System.Web.Mvc;
using CaldaBex.Common.Utils;

namespace CaldaBex.Common
{
    /// <summary>
    /// 扩展方法
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// URL 编码（null 时为空字符串）
        /// </summary>
        public static string UrlEncode(this string txt)
        {
            return FormatUtil.UrlEncode(txt);
        }

        /// <summary>
        /// 取得表单的整数值，没有或不是整数时为 0
        /// </summary>
        public static int GetInt32(this FormCollection p, string name)
        {
            int value;
            // A missing or non-numeric field yields 0, the same as an explicit 0.
            int.TryParse(p[name], out value);
            return value;
        }

        /// <summary>
        /// 取得表单的布尔值（复选框提交 "on"，MVC 的 CheckBox 提交 "true,false"）
        /// </summary>
        public static bool GetBoolean(this FormCollection p, string name)
        {
            // Only the first comma-separated value counts. A checked MVC CheckBox posts
            // "true,false", an unchecked one posts "false", and the match ignores case.
            string value = (p[name] ?? "").Split(',')[0].Trim().ToLower();
            return value == "on" || value == "true";
        }
    }
}
