/*
 * Resolves a theme folder's display name by reading the name element of its Theme.config under
 * Content/Themes, and falls back to the folder name.
 */
using System.IO;
using System.Web;
using System.Xml;

namespace CaldaBex.Common
{
    /// <summary>
    /// 主题配置（读取 Content/Themes/主题文件夹/Theme.config）
    /// </summary>
    public class ThemeConfig
    {
        /// <summary>
        /// 读取主题文件夹的配置
        /// </summary>
        /// <param name="folderName">主题文件夹名称</param>
        public ThemeConfig(string folderName)
        {
            FolderName = folderName;
            // ThemeName keeps the folder name when Theme.config is missing, has no /theme/name
            // node, or that node is blank.
            ThemeName = folderName;
            // AppendTrailingSlash lets this path work both at the site root and under a virtual
            // directory; "/app" becomes "/app/Content/Themes/X/Theme.config".
            string file = HttpContext.Current.Server.MapPath(string.Format("{0}Content/Themes/{1}/Theme.config", VirtualPathUtility.AppendTrailingSlash(HttpContext.Current.Request.ApplicationPath), folderName));
            if (File.Exists(file))
            {
                var doc = new XmlDocument();
                // If the file is not well-formed XML, Load throws and the exception leaves the
                // constructor.
                doc.Load(file);
                var node = doc.SelectSingleNode("/theme/name");
                if (node != null && !string.IsNullOrWhiteSpace(node.InnerText))
                {
                    // Surrounding whitespace in the name element is trimmed.
                    ThemeName = node.InnerText.Trim();
                }
            }
        }

        /// <summary>
        /// 主题文件夹名称
        /// </summary>
        public string FolderName { get; private set; }

        /// <summary>
        /// 主题名称
        /// </summary>
        public string ThemeName { get; private set; }
    }
}
