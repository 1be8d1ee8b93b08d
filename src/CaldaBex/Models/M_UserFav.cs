using System.Collections.Generic;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 我关注的话题
    /// </summary>
    public class M_UserFav : _ModelBase {

        /// <summary>
        /// 关注的话题列表
        /// </summary>
        public List<Data.TbTopic> TopicList { get; set; }

        /// <summary>
        /// 翻页
        /// </summary>
        public string Pager { get; set; }
    }
}
