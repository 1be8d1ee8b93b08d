/*
 * Reads a query-string parameter of the current request as an int, with a missing or unparsable
 * value giving 0.
 */
using System.Web;

namespace CaldaBex.BLL.Utils
{
    /// <summary>
    /// 请求参数工具
    /// </summary>
    public static class RequestUtil
    {
        /// <summary>
        /// 取得查询字符串里的整数值，没有或不是整数时为 0
        /// </summary>
        /// <param name="name">参数名</param>
        /// <returns>整数值</returns>
        public static int QueryInt32(string name)
        {
            int value;
            // TryParse leaves value at 0 when the parameter is absent or not an integer (for
            // example ?page=abc), so callers cannot tell 0 from absent.
            int.TryParse(HttpContext.Current.Request.QueryString[name], out value);
            return value;
        }
    }
}
