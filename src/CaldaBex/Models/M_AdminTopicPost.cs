using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 话题文章编辑
    /// </summary>
    public class M_AdminTopicPost : _ModelAdminBase {

        /// <summary>
        /// 话题实体
        /// </summary>
        public Data.TbTopic TopicInfo { get; set; }
    }
}
