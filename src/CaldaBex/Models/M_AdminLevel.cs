using System.Collections.Generic;
using System.Web;
using CaldaBex.Data;

namespace CaldaBex.Models {
    /// <summary>
    /// 用户等级卡管理
    /// </summary>
    public class M_AdminLevel : _ModelAdminBase {

        /// <summary>
        /// 用户等级卡DataList
        /// </summary>
        public List<TbLevel> LevelList { get; set; }

        /// <summary>
        /// 用户等级卡编辑器实体
        /// </summary>
        public TbLevel LevelInfo { get; set; }

        /// <summary>
        /// 分页
        /// </summary>
        public string Pager { get; set; }
    }
}
