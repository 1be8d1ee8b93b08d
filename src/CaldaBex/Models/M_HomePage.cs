using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 首页
    /// </summary>
    public class M_HomePage : _ModelBase {

        /// <summary>
        /// 自定义页面
        /// </summary>
        public Data.TbPage PageInfo { get; set; }
    }
}
