using System;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 错误提示
    /// </summary>
    public class M_SystemMsgError : _ModelBase {

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 返回链接
        /// </summary>
        public string LinkUrl { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public Exception Error { get; set; }

    }
}
