using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 自定义页面编辑
    /// </summary>
    public class M_AdminPagePost : _ModelAdminBase {

        /// <summary>
        /// 实体
        /// </summary>
        public Data.TbPage PageInfo { get; set; }
    }
}
