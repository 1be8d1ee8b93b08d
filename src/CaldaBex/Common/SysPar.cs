namespace CaldaBex.Common
{
    /// <summary>
    /// 系统参数
    /// </summary>
    public static class SysPar
    {
        /// <summary>
        /// 数据库版本（Update.aspx 所知的最新版本）
        /// </summary>
        public const int SysDbVer = 141008001;

        /// <summary>
        /// 系统版本
        /// </summary>
        public static string SysVer
        {
            // The version text follows SysDbVer, e.g. "Ver 141008001".
            get { return "Ver " + SysDbVer; }
        }

        /// <summary>
        /// 系统网址（本站首页）
        /// </summary>
        public static string SysUrl
        {
            // A new WebPaths is built on each read.
            get { return new WebPaths().Home; }
        }
    }
}
