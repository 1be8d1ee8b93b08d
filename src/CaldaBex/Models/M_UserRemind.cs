using System.Collections.Generic;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 系统消息
    /// </summary>
    public class M_UserRemind : _ModelBase {

        /// <summary>
        /// 系统消息列表
        /// </summary>
        public List<Data.TbRemind> RemindList { get; set; }

        /// <summary>
        /// 翻页
        /// </summary>
        public string Pager { get; set; }
    }
}
