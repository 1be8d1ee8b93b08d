/*
 * Stores a dictionary of strings as the sub-keys of one HTTP cookie and reads it back. Values are
 * URL-encoded on write and decoded on read, so Set and Get round-trip. Set replaces the whole
 * cookie in the response, so any key left out of the dictionary is dropped. Clear sends an empty
 * cookie of the same name whose expiry has already passed.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// Cookie 工具（一个 Cookie 保存多个键值）
    /// </summary>
    public static class CookieUtil
    {
        /// <summary>
        /// 读取 Cookie 的全部键值，没有时为空字典
        /// </summary>
        public static Dictionary<string, string> Get(string key)
        {
            // Returns an empty dictionary, never null, when the cookie is absent or has no
            // sub-keys.
            var dic = new Dictionary<string, string>();
            HttpCookie cookie = HttpContext.Current.Request.Cookies[key];
            if (cookie != null && cookie.HasKeys)
            {
                foreach (string name in cookie.Values.AllKeys)
                {
                    // Null names are skipped because a Dictionary cannot hold a null key.
                    if (name != null)
                    {
                        // A repeated name overwrites the earlier entry, so the last one read wins.
                        dic[name] = HttpUtility.UrlDecode(cookie.Values[name]);
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// 写入 Cookie 的全部键值
        /// </summary>
        public static void Set(string key, Dictionary<string, string> values)
        {
            // HttpOnly keeps the cookie away from client script, and with no Expires set it lasts
            // only for the browser session.
            var cookie = new HttpCookie(key) { HttpOnly = true };
            foreach (var item in values)
            {
                cookie.Values[item.Key] = HttpUtility.UrlEncode(item.Value);
            }
            // Cookies.Set replaces a same-named cookie already queued in this response instead of
            // adding a second one.
            HttpContext.Current.Response.Cookies.Set(cookie);
        }

        /// <summary>
        /// 清除 Cookie
        /// </summary>
        public static void Clear(string key)
        {
            // An expiry date in the past tells the browser to delete the cookie it holds under
            // this name.
            HttpContext.Current.Response.Cookies.Set(new HttpCookie(key) { Expires = DateTime.Now.AddDays(-1) });
        }
    }
}
