using System.Collections.Generic;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 主题管理
    /// </summary>
    public class M_AdminTheme : _ModelAdminBase {

        /// <summary>
        /// 系统主题列表
        /// </summary>
        public List<Models.M_AdminThemeFolderItem> Folders { get; set; }

        /// <summary>
        /// 当前主题名称
        /// </summary>
        public string CurrThemeName { get; set; }
    }
}
