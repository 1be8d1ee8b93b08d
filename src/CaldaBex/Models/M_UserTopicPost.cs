using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 发起新话题
    /// </summary>
    public class M_UserTopicPost : _ModelBase {

        /// <summary>
        /// 话题实体
        /// </summary>
        public Data.TbTopic TopicInfo { get; set; }
    }
}
