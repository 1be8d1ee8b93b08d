using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 班级管理
    /// </summary>
    public class M_AdminClass : _ModelAdminBase {

        /// <summary>
        /// 任务班级的实体
        /// </summary>
        public Data.TbClass ClassInfo { get; set; }
    }
}
