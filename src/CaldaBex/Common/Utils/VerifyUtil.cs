/*
 * Input checks used by forms and uploads: an allowed-extension test, a letter-first username
 * pattern with a length range, and a simple email pattern. A null value fails each check rather
 * than throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// 数据验证工具
    /// </summary>
    public static class VerifyUtil
    {
        /// <summary>
        /// 文件扩展名是否为其中之一（不区分大小写）
        /// </summary>
        public static bool IsExtension(string path, params string[] exts)
        {
            // GetExtension returns the dot and the last extension, or "" when there is none;
            // "a.tar.gz" gives ".gz".
            string ext = Path.GetExtension(path ?? string.Empty);
            // An empty exts array accepts nothing.
            return exts.Any(e => string.Equals(e, ext, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// 是否为字母开头，由字母、数字、下划线组成，长度在范围内的用户名
        /// </summary>
        public static bool IsUsername(string uid, int minLength, int maxLength)
        {
            // Both length bounds are inclusive. The value must start with an ASCII letter followed
            // only by letters, digits or underscores, so "a_1" passes while "1a" and "a-b" fail.
            return uid != null && uid.Length >= minLength && uid.Length <= maxLength && Regex.IsMatch(uid, "^[A-Za-z][A-Za-z0-9_]*$");
        }

        /// <summary>
        /// 是否为邮箱地址
        /// </summary>
        public static bool IsEmail(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[\w.+-]+@[\w-]+(\.[\w-]+)+$");
        }
    }
}
