using CaldaBex.Data;
using System.Collections.Generic;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 话题标签管理
    /// </summary>
    public class M_AdminTag : _ModelAdminBase {

        /// <summary>
        /// 话题标签DataList
        /// </summary>
        public List<TbTag> TagList { get; set; }

        /// <summary>
        /// 话题标签编辑器实体
        /// </summary>
        public TbTag TagInfo { get; set; }

        /// <summary>
        /// 分页
        /// </summary>
        public string Pager { get; set; }
    }
}
