using System.Web;

namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// 访问者机器信息
    /// </summary>
    public static class MachineUtil
    {
        /// <summary>
        /// 客户端 IP
        /// </summary>
        public static string ClientIP
        {
            // This is the address of the direct peer; behind a proxy it is the proxy's.
            get { return HttpContext.Current.Request.UserHostAddress; }
        }
    }
}
