using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 管理页面导航链接实体
    /// </summary>
    public class AdminLinkNavItem {
        /// <summary>
        /// 链接名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 链接
        /// </summary>
        public string Link { get; set; }
    }
}
