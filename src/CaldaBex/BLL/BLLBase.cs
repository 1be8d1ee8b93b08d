/*
 * Base class for the business objects. On construction it opens a Data.DbMainContainer and copies
 * every TbSetting row into a SettingConfig, keyed by each row's CfgKey. It then builds a WebPaths.
 * Subclasses share the resulting DB, Cfg and Paths for the life of the instance.
 */
using System;
using System.Linq;
using CaldaBex.Common;

namespace CaldaBex.BLL
{
    /// <summary>
    /// 业务基础类
    /// </summary>
    public class _BLLBase : IDisposable
    {
        /// <summary>
        /// 网站设置
        /// </summary>
        public SettingConfig Cfg { get; private set; }
        /// <summary>
        /// 相关地址
        /// </summary>
        public WebPaths Paths { get; private set; }
        /// <summary>
        /// 数据库访问类
        /// </summary>
        public Data.DbMainContainer DB = new Data.DbMainContainer();


        /// <summary>
        /// 业务基础类，初始化自动读网站配置
        /// </summary>
        public _BLLBase()
        {
            //网站配置信息
            Cfg = new SettingConfig();
            // The whole settings table is loaded once for each new business object, so every
            // instance costs one query before any other work.
            foreach (var s in DB.TbSetting.ToList())
            {
                Cfg.Set(s.CfgKey, s);
            }
            //相关地址
            Paths = new WebPaths();
        }


        /// <summary>
        /// The body is empty, so disposing the object leaves DB untouched.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
