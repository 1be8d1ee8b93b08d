using System.Collections.Generic;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 后台视图Model基类
    /// </summary>
    public class _ModelAdminBase {

        /// <summary>
        /// 全局
        /// </summary>
        public M_Global Global { get; set; }

        /// <summary>
        /// 班级列表
        /// </summary>
        public List<Data.TbClass> AdminClassList { get; set; }
    }
}
