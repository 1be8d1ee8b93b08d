using System.Configuration;

namespace CaldaBex.Common
{
    /// <summary>
    /// Web.config 里的网站参数
    /// </summary>
    public static class WebConfig
    {
        /// <summary>
        /// 登录 Cookie 的名称（appSettings：CookieKey）
        /// </summary>
        public static string CookieKey
        {
            // Null when the key is absent from appSettings; the value is handed to CookieUtil as
            // the cookie name unchanged.
            get { return ConfigurationManager.AppSettings["CookieKey"]; }
        }

        /// <summary>
        /// 用户表为空时第一次登录所建管理员 Admin 的密码（appSettings：DefaultAdminPassword）
        /// </summary>
        public static string DefaultAdminPassword
        {
            // Passed to Register as both the password and its confirmation, so the two always
            // agree.
            get { return ConfigurationManager.AppSettings["DefaultAdminPassword"]; }
        }
    }
}
