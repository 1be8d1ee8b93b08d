/*
 * Text helpers for display and links: they strip HTML to plain text, collect distinct @names from
 * that text, shorten strings with an ellipsis, and HTML- or URL-encode values. Each one treats
 * null as an empty string. SelectAt runs on ClearHtml's output, so mentions inside markup
 * attributes are not collected.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;

namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// 文本格式工具（参数为 null 时按空字符串处理）
    /// </summary>
    public static class FormatUtil
    {
        /// <summary>
        /// 清除 HTML 标签，得到纯文本
        /// </summary>
        public static string ClearHtml(string txt)
        {
            if (string.IsNullOrEmpty(txt)) { return string.Empty; }
            // Tags are removed before entities are decoded, so "&lt;b&gt;" survives as literal
            // "<b>" text; "<p>a &amp; b</p>" becomes "a & b".
            return HttpUtility.HtmlDecode(Regex.Replace(txt, "<[^>]*>", string.Empty)).Trim();
        }

        /// <summary>
        /// 取出文本里 @ 后面的用户名（不重复）
        /// </summary>
        public static List<string> SelectAt(string txt)
        {
            var list = new List<string>();
            // \w+ stops at the first non-word character, so "@tom, @ann @tom" yields tom and ann.
            foreach (Match m in Regex.Matches(ClearHtml(txt), @"@(\w+)"))
            {
                // List.Contains keeps first-seen order and is case-sensitive, so "Tom" and "tom"
                // are both kept.
                if (!list.Contains(m.Groups[1].Value))
                {
                    list.Add(m.Groups[1].Value);
                }
            }
            return list;
        }

        /// <summary>
        /// 字符截断并加省略号
        /// </summary>
        public static string StrCut(string txt, int len)
        {
            if (string.IsNullOrEmpty(txt)) { return string.Empty; }
            // len counts UTF-16 characters and the ellipsis is added afterwards, so
            // StrCut("abcdef", 4) gives "abcd..." (7 characters); a negative len makes Substring
            // throw.
            return txt.Length > len ? txt.Substring(0, len) + "..." : txt;
        }

        /// <summary>
        /// HTML 编码
        /// </summary>
        public static string HtmlEncode(string txt)
        {
            // Null becomes an empty string instead of reaching the encoder.
            return HttpUtility.HtmlEncode(txt ?? string.Empty);
        }

        /// <summary>
        /// URL 编码
        /// </summary>
        public static string UrlEncode(string txt)
        {
            // Null becomes an empty string, so the Extensions.UrlEncode wrapper never returns
            // null.
            return HttpUtility.UrlEncode(txt ?? string.Empty);
        }
    }
}
