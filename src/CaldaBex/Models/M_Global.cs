/*
 * Carries data shared across views as a plain property bag: paging, configuration, the signed-in
 * user, URL helpers and navigation lists. It has no logic, so each property stays null or zero
 * until it is assigned elsewhere.
 */
using System;
using System.Collections.Generic;
using CaldaBex.Common;
using CaldaBex.Data;
namespace CaldaBex.Models
{
    /// <summary>
    /// 全局共享数据
    /// </summary>
    public class M_Global
    {
        public int PageCurr { get; set; }
        public int PageSize { get; set; }
        public SettingConfig Config { get; set; }
        public DicBase<String> HtmlBlockList { get; set; }
        public TbUser LoginUser { get; set; }
        public WebPaths Paths { get; set; }
        public ViewUtils Utils { get; set; }
        public ThemeConfig ThemeConfig { get; set; }
        public List<TbClass> ClassList { get; set; }
        public TbPage CurrPageInfo { get; set; }
        public TbClass CurrClassInfo { get; set; }
        public ViewSwitch Switch { get; set; }
        public int UserNewRemindCount { get; set; }
        public List<TbTopic> GlobalLastTopicList { get; set; }
        public List<TbPage> PageList { get; set; }
        /// <summary>
        /// Holds only a stopwatch reference; starting and reading it happen outside this class.
        /// </summary>
        public System.Diagnostics.Stopwatch ExecuteStopwatch { get; set; }
    }
}
