using System.Collections.Generic;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 我发起的话题列表
    /// </summary>
    public class M_UserTopicList : _ModelBase {

        /// <summary>
        /// 发起的话题列表
        /// </summary>
        public List<Data.TbTopic> TopicList { get; set; }

        /// <summary>
        /// 翻页
        /// </summary>
        public string Pager { get; set; }
    }
}
