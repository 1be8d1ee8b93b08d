/*
 * Base MVC controller that builds the shared per-request state and gives subclasses helpers for
 * theme view paths and message dialogs. Its constructor opens a DbMainContainer, starts a
 * stopwatch, checks the database version once per application, signs the user in from a cookie,
 * and then builds an M_Global that views read as ViewBag.Global. Settings, theme configuration and
 * the database-check flag are static, so every controller instance shares them until a Reload
 * method replaces them. Switch and LoginUser must be set before GlobalModel is built, because the
 * model copies them at that moment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using CaldaBex.BLL;
using CaldaBex.BLL.Utils;
using CaldaBex.Common;
using CaldaBex.Common.Utils;
using CaldaBex.Data;
using CaldaBex.Models;
using ScriptUtil = CaldaBex.Common.Utils.ScriptUtil;

namespace CaldaBex.Controllers {
	#region Controller基类

    /// <summary>
    /// Controller基类(用于初始化通用资源，传递URL、Model等)
    /// </summary>
    public class _ControllerBase : Controller {

		/// <summary>
		/// 静态变量：完整配置文件（缓存）
		/// </summary>
		private static SettingConfig _cfg = null;

		/// <summary>
		/// 静态变量：当前主题配置文件（缓存）
		/// </summary>
		private static ThemeConfig _currThemeConfig = null;

		/// <summary>
		/// 静态变量：数据库是否为最新，(数据库对象缓存)
		/// </summary>
		private static bool _checkDbUpdate = false;

		#region 成员变量定义

        /// <summary>
        /// 数据库
        /// </summary>
        public DbMainContainer DB;
        
		/// <summary>
        /// 路径链接集合
        /// </summary>
        public WebPaths Paths;
		
		/// <summary>
		/// 功能权限
		/// </summary>
		public ViewSwitch Switch;

		/// <summary>
		/// 当前登陆用户
		/// </summary>
		public TbUser LoginUser;
	
		/// <summary>
		/// 提交到视图的全局使用的数据类
		/// </summary>
		public M_Global GlobalModel;

		/// <summary>
		/// 系统日志记录对象
		/// </summary>
		private LogUtil _sysLog;

		#endregion
		

		#region 属性块

	    /// <summary>
	    /// 系统配置参数集合字典（只读）
	    /// </summary>
	    /// <remarks>缓存</remarks>
	    public SettingConfig Cfg
	    {
	        get
	        {
	            // Loaded on first access and then shared by every controller instance until
	            // ReloadSettingConfig runs again.
	            if (_cfg == null)
	            {
	                ReloadSettingConfig();
	            }
	            return _cfg;
	        }
	    }

	    /// <summary>
	    /// 重新加载系统参数
	    /// </summary>
	    public void ReloadSettingConfig()
	    {
	        // Replaces the static cache, so the next Cfg read in any controller returns the new
	        // settings.
	        _cfg=new BLLSetting().Cfg;
	    }


	    /// <summary>
	    /// 当前主题配置(只读)
	    /// </summary>
	    /// <remarks>缓存</remarks>
	    public ThemeConfig CurrThemeConfig
	    {
	        get
	        {
	            if (_currThemeConfig == null)
	            {
	                ReloadCurrThemeConfig();
	            }
	            return _currThemeConfig;
	        }
	    }

	    /// <summary>
	    /// 重新加载当前主题配置
	    /// </summary>
	    public void ReloadCurrThemeConfig()
	    {
	        // Settings are reloaded first so the theme name is read from current settings rather
	        // than from a stale cached copy.
	        ReloadSettingConfig();
	        string currTheme = Cfg.GetString(SettingConfigValue.Theme);
	        _currThemeConfig = new ThemeConfig(currTheme);
	    }

	    /// <summary>
		/// 每块的页码数量 (处理分页)
		/// </summary>
		public int TempPageSize
		{
			get
			{
				int res = RequestUtil.QueryInt32("pageSize");
				// A value of zero or less falls back to 20; for example pageSize=-5 gives 20,
				// while pageSize=50 gives 50.
				return res <= 0 ? 20 : res;
			}
		}
	
		/// <summary>
		/// 当前页码(处理分页)
		/// </summary>
		public int PageCurr
		{
			get
			{
				int res = RequestUtil.QueryInt32("page");
				// Clamps to the first page; for example page=0 or page=-3 gives 1.
				return res < 1 ? 1 : res;
			}
		}

	    /// <summary>
	    /// 系统日志记录对象(属性)
	    /// </summary>
	    public LogUtil SysLog
	    {
	        get
	        {
	            if (_sysLog == null)
	            {
	                // Built once per controller instance; the file name takes the current date as
	                // yyyy-MM-dd under Content/Log beneath the application root.
	                _sysLog = new LogUtil(new LogUtilConfig()
	                {
	                    LogSwitch = false,
	                    Mode = LogUtilMode.File,
	                    FilePath = System.Web.HttpContext.Current.Server.MapPath(VirtualPathUtility.AppendTrailingSlash(System.Web.HttpContext.Current.Request.ApplicationPath) + "Content/Log/" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt"),
	                });
	            }
	            return _sysLog;
	        }
	    }

	    #endregion
		

	    /// <summary>
		/// 初始化全局变量
		/// </summary>
		public _ControllerBase()
		{
			// Runs for each controller instance, so every field below is rebuilt for every request
			// the controller handles.
			DB = new DbMainContainer();
		    Paths = new WebPaths();
		    Switch = null;
		    LoginUser = null;
		    GlobalModel = null;

		    _sysLog = null;

            _stopwatch = null;

			//---------------------------开始计时-------------------------
            _stopwatch=new Stopwatch();
            // Started before any database work so that ExecuteStopwatch in GlobalModel measures
            // the whole construction.
            _stopwatch.Start();
			

			//----------------如果数据库未更新，自动跳转-------------------
            if (!_checkDbUpdate)
            {
                // SingleOrDefault throws if TbSys holds more than one row; an empty table gives
                // null, which skips the check and leaves it to run again on the next instance.
                TbSys sysModel = DB.TbSys.SingleOrDefault();
                if (sysModel != null)
                {
                    if (SysPar.SysDbVer != sysModel.Ver)
                    {
                        // Response.Redirect(string) ends the response, so the flag below is not
                        // set on a version mismatch and the check runs again on later requests.
                        System.Web.HttpContext.Current.Response.Redirect(Paths.Home + "Update.aspx");
                    }
                    // Static flag: after one successful match, no controller in this application
                    // checks the version again.
                    _checkDbUpdate = true;//验证标记，整个日期期间，只验证一次数据库
                }
            }
		    


            //-------------------处理Cookie获取登陆信息-------------------
            Switch = new ViewSwitch();
			Dictionary<string, string> cookieDic =  CookieUtil.Get(WebConfig.CookieKey);
			// A username and password pair takes priority; if both are present, APISIGN is ignored
			// even when the credential login fails.
			if (cookieDic.ContainsKey("USERNAME") && cookieDic.ContainsKey("PASSWORD"))
			{
			    BLLResult<TbUser> bllLogin = new BLLUser().Login(cookieDic["USERNAME"], cookieDic["PASSWORD"], true);
			    if (bllLogin.IsSuccess)
			    {
			        // On a failed login LoginUser stays null and Switch keeps its default flags.
			        LoginUser = bllLogin.ResultModel;
                    Switch.IsLogin = true;
                    Switch.IsAdmin = LoginUser.IsAdmin;
			    }
			}
            else if (cookieDic.ContainsKey("APISIGN"))
            {
                // Same outcome as the credential branch, but the login uses the stored sign value
                // alone.
                BLLResult<TbUser> bllLogin = new BLLUser().Login(cookieDic["APISIGN"]);
                if (bllLogin.IsSuccess)
                {
                    LoginUser = bllLogin.ResultModel;
                    Switch.IsLogin = true;
                    Switch.IsAdmin = LoginUser.IsAdmin;
                }
            }

			//-----------------------初始化全局变量------------------------
		    int globalLastNumber= Cfg.GetInt(SettingConfigValue.GlobalLastNumber);
		    // Topics are queried only when GlobalLastNumber is above zero (0 gives an empty list),
		    // and reminders are counted only when signed in, since LoginUser is null otherwise.
		    GlobalModel = new M_Global()
		    {
		        Config = Cfg,
		        ThemeConfig = CurrThemeConfig,
		        LoginUser = LoginUser,
		        PageSize = TempPageSize,
		        PageCurr = PageCurr,
		        Paths = Paths,
		        Utils = new ViewUtils(Paths),
		        ClassList = new BLLClass().SelectClass(true).ResultModel,
		        GlobalLastTopicList = globalLastNumber > 0
                    ? new BLLMessage().SelectTopic(null, null, true, null, globalLastNumber, 1, OrderMode.Last).ResultModel
                    : new List<TbTopic>(),
		        Switch = Switch,
		        UserNewRemindCount = Switch.IsLogin ? DB.TbRemind.Count(w => w.ToUserGuid == LoginUser.Guid && w.IsNew):0,
                PageList = DB.TbPage.Where(w=>w.IsShow).OrderBy(w=>w.Sorting).ToList(),
		        ExecuteStopwatch = _stopwatch,
		    };

            // Every TbHtmlBlock row is loaded on each request and stored by Name, so views can
            // look up a block's Code by its name.
            GlobalModel.HtmlBlockList=new DicBase<string>();
            DB.TbHtmlBlock.ToList().ForEach(item =>
            {
                GlobalModel.HtmlBlockList.Set(item.Name,item.Code);
            });

            //-------------------------静态缓存变量--------------------------
            //标签静态列表，对应 DictInvoke 字典调用类
            if (DictInvoke.TagsDic == null)
            {
                // Static tag list filled once per application; later tag changes are not picked up
                // by this code.
                DictInvoke.TagsDic = DB.TbTag.ToList();
            }


            // Set last, so views see a fully built GlobalModel.
            ViewBag.Global = GlobalModel;
		}

	    /// <summary>
		/// 处理主题文件夹的Cshtml页面路径
		/// </summary>
		/// <param name="viewName">主题文件下对应某主题名称下一层目录文件路径</param>
        /// <returns>主题CSHTML文件相对路径</returns>
		public string WebTheme(string viewName)
		{
			// AppendTrailingSlash adds a slash only if it is missing; for example, ApplicationPath
			// "/blog", folder "Default" and view "Index" give
			// "/blog/Content/Themes/Default/Index.cshtml".
			return string.Format(VirtualPathUtility.AppendTrailingSlash(Request.ApplicationPath) + "Content/Themes/{0}/{1}.cshtml", CurrThemeConfig.FolderName, viewName);
		}

		/// <summary>
		/// 处理后台文件夹的Cshtml页面路径
		/// </summary>
		/// <param name="viewName">后台文件夹下对应某主题名称下一层目录文件路径</param>
        /// <returns>后台CSHTML文件相对路径</returns>
		public string AdminTheme(string viewName)
		{
			// Ignores the theme; for example "Dialog/SysError" under root "/" gives
			// "/Content/Admin/Dialog/SysError.cshtml".
			return string.Format(VirtualPathUtility.AppendTrailingSlash(Request.ApplicationPath) + "Content/Admin/{0}.cshtml", viewName);
		}
		
		/// <summary>
		/// 渲染错误提示页面
		/// </summary>
		/// <param name="e">错误</param>
		/// <param name="jump">跳转URL</param>
		/// <returns></returns>
        public ViewResult RenderErrorPage(Exception e,string jump)
		{
			// Discards any buffered output so that only the dialog view reaches the client.
			System.Web.HttpContext.Current.Response.Clear();
			if(String.IsNullOrEmpty(jump))
			{
                // With no target given, the dialog's link goes back one step in browser history.
                jump = string.Format("javascript:{0}",ScriptUtil.HistoryBack());
			}
		    // The exception itself is also passed to the view, beside its message.
		    return View(AdminTheme("Dialog/SysError"),
		        new M_SystemMsgError()
		        {
		            Global = GlobalModel,
		            Message = e.Message,
		            LinkUrl = jump,
		            Error = e
		        });
		}

		/// <summary>
		/// 渲染错误提示页面
		/// </summary>
		/// <param name="e">错误</param>
		/// <returns></returns>
		public ViewResult RenderErrorPage(Exception e)
		{
            return RenderErrorPage(e,null);
		}

        /// <summary>
        /// 渲染成功提示页面
        /// </summary>
        /// <param name="msg">提示消息</param>
        /// <param name="jump">跳转URL</param>
        /// <returns></returns>
        public ViewResult RenderSuccessPage(string msg, string jump)
		{
			System.Web.HttpContext.Current.Response.Clear();
			// Unlike the error and warning pages, success falls back to the referring page; with
			// no referrer, jump stays null or empty.
			if(String.IsNullOrEmpty(jump) && Request.UrlReferrer!=null)
			{
				jump = Request.UrlReferrer.ToString();
			}
            return View(AdminTheme("Dialog/SysSuccess"), new M_SystemMsgSuccess() { Global = GlobalModel, Message = msg, LinkUrl = jump });
		}

		/// <summary>
		/// 渲染成功提示页面
		/// </summary>
		/// <param name="msg">提示消息</param>
		/// <returns></returns>
		public ViewResult RenderSuccessPage(string msg)
		{
            return RenderSuccessPage(msg,null);
		}
		
		/// <summary>
		/// 渲染警告提示页面
		/// </summary>
		/// <param name="msg">提示消息</param>
		/// <param name="jump">跳转URL</param>
		/// <returns></returns>
        public ViewResult RenderWarningPage(string msg, string jump)
		{
			System.Web.HttpContext.Current.Response.Clear();
			if(String.IsNullOrEmpty(jump))
			{
				// Same history-back fallback as the error page.
				jump = string.Format("javascript:{0}",ScriptUtil.HistoryBack());
			}
            return View(AdminTheme("Dialog/SysWarning"), new M_SystemMsgWarning() { Global = GlobalModel, Message = msg, LinkUrl = jump });
		}

        /// <summary>
        /// 渲染警告提示页面
        /// </summary>
        /// <param name="msg">提示消息</param>
        /// <returns></returns>
        public ViewResult RenderWarningPage(string msg)
		{
            return RenderWarningPage(msg,null);
		}

	    /// <summary>
	    /// Assigned and started in the constructor, then handed to GlobalModel as ExecuteStopwatch.
	    /// </summary>
	    private Stopwatch _stopwatch;
    }

	#endregion
	
}
