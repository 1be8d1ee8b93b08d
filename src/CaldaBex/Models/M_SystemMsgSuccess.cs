using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 成功提示
    /// </summary>
    public class M_SystemMsgSuccess : _ModelBase {

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 返回链接
        /// </summary>
        public string LinkUrl { get; set; }
    }
}
