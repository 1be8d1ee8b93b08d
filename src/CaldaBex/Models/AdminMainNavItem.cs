using System.Collections.Generic;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 管理页面主菜单实体
    /// </summary>
    public class AdminMainNavItem  {
        /// <summary>
        /// 主菜单名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 主菜单链接
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// 主菜单CSS类
        /// </summary>
        public string CssClass { get; set; }

        /// <summary>
        /// 子菜单
        /// </summary>
        public List<AdminLinkNavItem> LinkNavs { get; set; }
    }
}
