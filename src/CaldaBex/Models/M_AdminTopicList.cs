using System.Collections.Generic;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 话题管理
    /// </summary>
    public class M_AdminTopicList : _ModelAdminBase {

        /// <summary>
        /// 话题列表
        /// </summary>
        public List<Data.TbTopic> TopicList { get; set; }

        /// <summary>
        /// 分页信息
        /// </summary>
        public string Pager { get; set; }
    }
}
