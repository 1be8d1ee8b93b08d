/*
 * Appends timestamped lines to a text file, with LogUtilConfig choosing whether and where to
 * write. Write checks the switch and the mode on every call, so changing the config object changes
 * behaviour for later calls. Only File mode produces output.
 */
using System;
using System.IO;

namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// 日志配置
    /// </summary>
    public class LogUtilConfig
    {
        /// <summary>
        /// 写入模式
        /// </summary>
        public LogUtilMode Mode { get; set; }

        /// <summary>
        /// 是否写入日志
        /// </summary>
        public bool LogSwitch { get; set; }

        /// <summary>
        /// 日志文件路径（文件模式）
        /// </summary>
        public string FilePath { get; set; }
    }

    /// <summary>
    /// 日志记录
    /// </summary>
    public class LogUtil
    {
        /// <summary>
        /// The config object is held by reference, so later changes to it apply to later Write
        /// calls.
        /// </summary>
        private LogUtilConfig _cfg;

        /// <summary>
        /// 按配置建立日志记录
        /// </summary>
        public LogUtil(LogUtilConfig cfg)
        {
            _cfg = cfg;
        }

        /// <summary>
        /// 写入一条日志（文件模式追加带时间的一行；没有日志表，数据库模式不写入）
        /// </summary>
        public void Write(string text)
        {
            // Nothing is written when logging is switched off or when the mode is anything other
            // than File.
            if (!_cfg.LogSwitch || _cfg.Mode != LogUtilMode.File)
            {
                return;
            }
            // Creating the folder first stops AppendAllText from failing on a missing directory;
            // CreateDirectory does nothing if the folder exists.
            Directory.CreateDirectory(Path.GetDirectoryName(_cfg.FilePath));
            // Each entry is the local time as yyyy-MM-dd HH:mm:ss, a space, the text and a
            // newline; text that contains newlines spreads over several lines.
            File.AppendAllText(_cfg.FilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, text, Environment.NewLine));
        }
    }
}
