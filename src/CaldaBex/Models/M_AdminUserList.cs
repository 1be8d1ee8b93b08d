using System.Collections.Generic;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 用户管理
    /// </summary>
    public class M_AdminUserList : _ModelAdminBase {

        /// <summary>
        /// 用户列表
        /// </summary>
        public List<Data.TbUser> UserList { get; set; }

        /// <summary>
        /// 分页
        /// </summary>
        public string Pager { get; set; }
    }
}
