/*
 * Produces small HTML fragments for views: a footer credit line, avatar img tags with a fallback
 * picture, and text helpers that pass straight through to FormatUtil. Only the avatar fallback
 * depends on the WebPaths given to the constructor.
 */
using System.Web;
using CaldaBex.Common.Utils;

namespace CaldaBex.Common {
    /// <summary>
    /// 页面帮助工具
    /// </summary>
    public class ViewUtils {
        /// <summary>
        /// Site paths from the constructor; ShowFace reads Home from it to build the fallback
        /// avatar URL.
        /// </summary>
        private WebPaths _paths;
        public ViewUtils(WebPaths paths) {
            this._paths = paths;
        }


        /// <summary>
        /// 底部附加版权信息
        /// </summary>
        public string Powered {
            get {
                // Placeholder {2} is the link target, {0} the coloured name markup and {1} the
                // version, with version and URL read from SysPar on each get.
                return string.Format( "Powered by <a href=\"{2}\" target=\"_blank\"><strong>{0}</strong></a> <i>{1}</i>",
                    "<font color=\"#CC0033\">Telvevan</font><font color=\"#6699CC\">Say</font>",
                    SysPar.SysVer,
                    SysPar.SysUrl
                    );
            }
        }

        /// <summary>
        /// 显示头像
        /// </summary>
        /// <param name="uFacePath"></param>
        /// <returns></returns>
        public string ShowFace(string uFacePath, int width, int height, string cssclass) {
            // A null, empty or blank path falls back to the default image under Paths.Home, and a
            // blank cssclass yields null, which string.Format writes as nothing, so no class
            // attribute appears; for example ("", 30, 30, "av") gives the fallback src, width and
            // height 30 and class="av".
            return string.Format("<img src=\"{0}\" width=\"{1}\" height=\"{2}\"{3} border=\"0\" alt=\"\"/>",
                                (string.IsNullOrWhiteSpace(uFacePath) ? this._paths.Home+ "Content/Images/no_photo.jpg" : uFacePath),
                                width,
                                height,
                                (string.IsNullOrWhiteSpace(cssclass))?null:" class=\"" + cssclass  + "\"");
        }

        /// <summary>
        /// 显示头像
        /// </summary>
        /// <param name="uFacePath"></param>
        /// <returns></returns>
        public string ShowFace(string uFacePath, int width, int height) {
            return this.ShowFace(uFacePath, width, height, null);
        }

        /// <summary>
        /// 显示头像
        /// </summary>
        /// <param name="uFacePath"></param>
        /// <returns></returns>
        public string ShowFace(string uFacePath) {
            // Defaults to a 50 by 50 image with no class attribute.
            return this.ShowFace(uFacePath, 50, 50, null);
        }


        /// <summary>
        /// 字符截断并加省略号
        /// </summary>
        /// <param name="txt"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public string StrCut(string txt, int len) {
            return FormatUtil.StrCut(txt,len);

        }


        /// <summary>
        /// 清除HTML
        /// </summary>
        /// <param name="txt"></param>
        /// <returns></returns>
        public string ClearHtml(string txt) {
            return FormatUtil.ClearHtml(txt);
        }

    }
}
