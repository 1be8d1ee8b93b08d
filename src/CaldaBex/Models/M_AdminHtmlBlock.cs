using System.Collections.Generic;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// HTML片段管理
    /// </summary>
    public class M_AdminHtmlBlock : _ModelAdminBase {

        /// <summary>
        /// DataList
        /// </summary>
        public List<Data.TbHtmlBlock> HtmlBlockList { get; set; }

        /// <summary>
        /// 当前实体
        /// </summary>
        public Data.TbHtmlBlock HtmlBlockInfo { get; set; }

        /// <summary>
        /// 分页
        /// </summary>
        public string Pager { get; set; }
    }
}
