using CaldaBex.Common;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 后台主题实体
    /// </summary>
    public class M_AdminThemeFolderItem {
        /// <summary>
        /// 主题文件夹名称
        /// </summary>
        public string FolderName { get; set; }

        /// <summary>
        /// 文件夹路径
        /// </summary>
        public string FolderPath { get; set; }

        /// <summary>
        /// 主题配置信息
        /// </summary>
        public ThemeConfig Config { get; set; }
    }
}
