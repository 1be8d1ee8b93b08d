using System.Collections.Generic;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 关键词过滤管理
    /// </summary>
    public class M_AdminFilter : _ModelAdminBase {

        /// <summary>
        /// 关键词过滤DataList
        /// </summary>
        public List<Data.TbFilter> FilterList { get; set; }

        /// <summary>
        /// 分页
        /// </summary>
        public string Pager { get; set; }
    }
}
