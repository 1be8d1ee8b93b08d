/*
 * Supplies shared plumbing for controllers: settings, switches, paths and the logged-in user, each
 * fetched through a newly constructed CacheUtil on every property read, plus helpers that render
 * the common result page and build link markup. Global bundles those same pieces into one object
 * that page models carry as their Global member, and its constructor loads the login user only
 * when the switch reports a login. Subclasses call WebTheme to resolve a themed view path and the
 * Render*Page methods to end an action with a success, warning or error screen.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Mvc;
using CaldaBex.Common;
using CaldaBex.Common.Utils;
using CaldaBex.BLL;
using CaldaBex.Models;
using CaldaBex.Data;

namespace CaldaBex.Controllers {
    /// <summary>
    /// 基础控制器
    /// </summary>
    public class _ControllerBase : Controller {


		/// <summary>
		/// 临时页尺寸
		/// </summary>
		public int TempPageSize { get { return this.Cfg.GetInt(SettingConfigValue.PageSize); } }

		/// <summary>
		/// 请求页码
		/// </summary>
		public int PageCurr {
			get {

				// The query value "page" is parsed with TryParse; a missing or non-numeric value
				// gives 1, while numbers such as 0 or -2 come back unchanged because no clamping
				// is done.
				int pg = 1;

				if (!int.TryParse(this.Request.QueryString["page"], out pg)) { pg = 1; }

				return pg;
			}
		}


		/// <summary>
		/// 系统参数
		/// </summary>
		public SettingConfig Cfg {
			get {
				// A new CacheUtil is constructed on every read, as are the ones behind Switch,
				// Paths and LoginUser.
				return new CacheUtil().SettingConfig;
			}
		}

		/// <summary>
		/// 登录用户
		/// </summary>
		public TbUser LoginUser {
			get {
				// Null whenever the switch reports no login, so code not guarded by a login check
				// has to handle null.
				if (this.Switch.IsLogin)
					return new CacheUtil().LoginUser();
				else
					return null;
			}
		}
		/// <summary>
		/// 开关
		/// </summary>
		public ViewSwitch Switch {
			get {
				return new CacheUtil().SwitchControl;
			}
		}


		/// <summary>
		/// 全局集合
		/// </summary>
		public Global GlobalModel {
			get {
				// Each read builds a new Global and therefore a new BaseId; keep one instance if
				// several parts of a page must share the same id.
				return new Global(this.Switch, this.Paths, this.Cfg, this.ViewUtils);
			}
		}


		/// <summary>
		/// 页面访问路径
		/// </summary>
		public WebPaths Paths {
			get {
				return new CacheUtil().WebPaths;
			}
		}

		/// <summary>
		/// JS引用
		/// </summary>
		public string ScriptUrl {
			get {
				return this.Paths.Home + "JS/";
			}
		}

		/// <summary>
		/// CS引用
		/// </summary>
		public string StyleUrl {
			get {
				return this.Paths.Home + "CSS/";
			}
		}


		/// <summary>
		/// 视图公用类
		/// </summary>
		public ViewUtils ViewUtils {
			get {
				return new ViewUtils(this.Paths);
			}
		}

		

		

		/// <summary>
		/// 返回错误
		/// </summary>
		/// <returns></returns>
		public ActionResult RenderErrorPage(Exception ex) {
			// In debug mode the page shows the exception message followed by its stack trace,
			// otherwise only a fixed generic message; the links offer a history-back step and the
			// site home.
			return View(this.WebTheme("Form/Result"), new M_FormResult() {
				Global = this.GlobalModel,
				Icon = M_FormResult.ResultIcon.Stop,
				Colour = M_FormResult.ResultColour.Red,
				RenderType = M_FormResult.ResultRenderType.Transfer,
				Message = HttpContext.IsDebuggingEnabled ? ex.Message + ex.StackTrace : "系统错误",
				Title = "错误",
				Description = "抱歉，系统在运行过程中发生异常，无法继续操作...",
				Paths = new string[] { "<a href=\"javascript:history.go(-1);\" onclick=\"top.$.window.hideLoader();\">返回上步</a>", this.WebLink(this.GlobalModel.Paths.Home, "返回首页") }
			});
		}

		/// <summary>
		/// 成功
		/// </summary>
		/// <param name="message"></param>
		/// <param name="paths"></param>
		/// <returns></returns>
		public ActionResult RenderSuccessPage(string message, params string[] paths) {
			// Links passed by the caller replace the defaults and switch the description to the
			// continue wording; with none, or a null array, the back and home links are used.
			return View(this.WebTheme("Form/Result"), new M_FormResult() {
				Global = this.GlobalModel,
				Icon = M_FormResult.ResultIcon.Ok,
				Colour = M_FormResult.ResultColour.Green,
				RenderType = M_FormResult.ResultRenderType.Transfer,
				Message = message,
				Title = "提示",
				Description = (paths != null && paths.Length > 0) ? "操作成功，您可以继续操作..." : "操作成功，请返回继续操作...",
				Paths = (paths != null && paths.Length > 0) ? paths : new string[] { "<a href=\"javascript:history.go(-1);\" onclick=\"top.$.window.hideLoader();\">返回上步</a> ", this.WebLink(this.GlobalModel.Paths.Home, "返回首页") }
			});
		}




		/// <summary>
		/// 返回警告
		/// </summary>
		/// <param name="message"></param>
		/// <returns></returns>
		public ActionResult RenderWarningPage(string message, params string[] paths) {
			return View(this.WebTheme("Form/Result"), new M_FormResult() {
				Global = this.GlobalModel,
				Icon = M_FormResult.ResultIcon.Waring,
				Colour = M_FormResult.ResultColour.Yellow,
				RenderType = M_FormResult.ResultRenderType.Transfer,
				Message = message,
				Title = "警告",
				Description = "操作发生警告，您无法继续操作...",
				Paths = (paths != null && paths.Length > 0) ? paths : new string[] { "<a href=\"javascript:history.go(-1);\" onclick=\"top.$.window.hideLoader();\">返回上步</a>", this.WebLink(this.GlobalModel.Paths.Home, "返回首页") }
			});
		}




		/// <summary>
		/// 页面主题
		/// </summary>
		/// <param name="templateName"></param>
		/// <returns></returns>
		public string WebTheme(string templateName) {
			// Joins the theme root, the configured theme name, the template and .cshtml; with a
			// theme root of /Themes/ and setting Default, "User/Home" becomes
			// /Themes/Default/User/Home.cshtml.
			return this.Paths.Theme + this.Cfg.Get(SettingConfigValue.WebTheme) + "/" + templateName + ".cshtml";
		}

		/// <summary>
		/// 转URL
		/// </summary>
		/// <param name="url"></param>
		/// <param name="title"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public string WebLink(string url, string title, string target) {
			return string.Format("<a href=\"{0}\" target=\"{2}\">{1}</a>", url, title, target);
		}

		/// <summary>
		/// 转URL
		/// </summary>
		/// <param name="url"></param>
		/// <param name="title"></param>
		/// <returns></returns>
		public string WebLink(string url, string title) {
			return WebLink(url, title, "_self");
		}

		/// <summary>
		/// 转URL
		/// </summary>
		/// <param name="url"></param>
		/// <param name="target"></param>
		/// <param name="title"></param>
		/// <param name="cssClass"></param>
		/// <returns></returns>
		public string WebLink(string url, string target, string title, string cssClass) {
			// Parameter order here is url, target, title, cssClass, unlike the three-argument
			// overload; title fills both the title attribute and the link text.
			return string.Format("<a href=\"{0}\" target=\"{1}\" title=\"{2}\" class=\"{3}\">{2}</a>", url, target, title, cssClass);
		}

		/// <summary>
		/// 覆盖点击链接
		/// </summary>
		/// <param name="title"></param>
		/// <param name="url"></param>
		/// <param name="client"></param>
		/// <param name="server"></param>
		/// <returns></returns>
		public string WebClickLink(string url, string title, string client, string server) {
			// A null client script gives a plain same-window link, a null server script gives a
			// link whose onmousedown runs client, and otherwise onmouseup also runs server; in the
			// last two cases url is not written into the markup.
			if (client == null)
				return WebLink(url, title, "_self");

			if (server == null)
				return string.Format("<a href=\"javascript:;\" onmousedown=\"{2};\">{1}</a>", url, title, client);

			return string.Format("<a href=\"javascript:;\" onmousedown=\"{2};\" onmouseup=\"{3};\">{1}</a>", url, title, client, server);
		}

    }


    /// <summary>
    /// 全局模型
    /// </summary>
    public class Global {

		private string _baseId;
		private string _title;
		private ViewSwitch _switch;

		private string _viewTitle;
		private CacheUtil _cacheUtil;


		/// <summary>
		/// 构造函数
		/// </summary>
		public Global(ViewSwitch swh,WebPaths paths,SettingConfig cfg,ViewUtils vUtils ) {
			// Cfg must be assigned before SetTitle runs because SetTitle reads it; _title and
			// _viewTitle both start as the configured site title.
			this._switch = swh;
			this.Paths = paths;
			this.Cfg = cfg;
			// A fresh 32-hex-digit id without hyphens for each instance, usable as a unique
			// element id.
			this._baseId = Guid.NewGuid().ToString("N");
			this._title = this.SetTitle();
			this._viewTitle = Cfg.GetString(SettingConfigValue.WebTitle);
			this._cacheUtil = new CacheUtil();
			this.ViewUtils = vUtils;
			// Uses the CacheUtil created two lines above, so that assignment has to stay before
			// this one.
			this.LoginUser = ( this._switch.IsLogin) ? this._cacheUtil.LoginUser():null;

		}


		/// <summary>
		/// 登录用户
		/// </summary>
		public TbUser LoginUser { get; private set; }


		/// <summary>
		/// 系统参数
		/// </summary>
		public SettingConfig Cfg { get; private set; }

		/// <summary>
		/// 元素ID
		/// </summary>
		public string BaseId { get { return this._baseId; } }

		/// <summary>
		/// 页面路径
		/// </summary>
		public WebPaths Paths { get; private set; }


		/// <summary>
		/// 设置标题
		/// </summary>
		/// <returns></returns>
		private string SetTitle() {
			return this.Cfg.GetString(SettingConfigValue.WebTitle);
		}

		/// <summary>
		/// 页面标题
		/// </summary>
		public string Title { 
			get { return this._title; }
			// The setter appends the site title: with site title "Forum", setting "Fav" makes the
			// getter return "Fav - Forum", while before any set it returns the site title alone.
			set {
				this._title = value + " - " +_viewTitle;
			}
		}

		/// <summary>
		/// 开关
		/// </summary>
		public ViewSwitch Switch { get { return this._switch; } }

		/// <summary>
		/// Web工具
		/// </summary>
		public ViewUtils ViewUtils { get; private set; }


	}

}
