using System.Collections.Generic;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 自定义页面管理
    /// </summary>
    public class M_AdminPageList : _ModelAdminBase {

        /// <summary>
        /// 自定义页面列表
        /// </summary>
        public List<Data.TbPage> PageList { get; set; }

        /// <summary>
        /// 分页
        /// </summary>
        public string Pager { get; set; }
    }
}
