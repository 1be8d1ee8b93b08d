using System.Web;
using CaldaBex.Data;

namespace CaldaBex.Models {
    /// <summary>
    /// 用户管理编辑
    /// </summary>
    public class M_AdminUserPost : _ModelAdminBase {

        /// <summary>
        /// 用户的实体
        /// </summary>
        public TbUser UserInfo { get; set; }
    }
}
