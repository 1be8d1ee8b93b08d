/*
 * Serves the back-office pages of the site: login, categories, tags, user levels, filter words,
 * users, settings, themes, HTML code blocks, topics, single pages and raw SQL execution. The
 * constructor runs for each request and loads the category list and the side navigation that the
 * admin views share. Every action except the two Login actions first checks Switch.IsAdmin and
 * redirects to the admin login if it is false. Most actions then hand the work to a BLL object
 * inside a using block and turn its result into a view, a success page with a return link, or a
 * warning page that shows the BLL message. GET actions act as list, edit-form and delete endpoints
 * depending on which query values are present, and POST actions insert when the posted Guid is
 * Guid.Empty and update otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using CaldaBex.BLL;
using CaldaBex.Common;
using CaldaBex.Common.Utils;
using CaldaBex.Data;
using CaldaBex.Models;

namespace CaldaBex.Controllers
{
    /// <summary>
    /// 管理员相关页面
    /// </summary>
    public class AdminController : _ControllerBase
    {
        /// <summary>
        /// Categories taken from SelectClass(null). They are fetched once per controller instance
        /// and passed as AdminClassList to most of the view models below.
        /// </summary>
        List<TbClass> _adminClassList = null;
        #region 构造函数

        /// <summary>
        /// MVC creates a new controller for each request, so this runs on every admin request
        /// before the action. The category query therefore also runs for requests that end in the
        /// login redirect.
        /// </summary>
        public AdminController()
        {
            // Only ResultModel is kept; IsSuccess and Message of this call are not read.
            _adminClassList = new BLLClass().SelectClass(null).ResultModel;

            // Six top-level menu entries, each with a link, an icon CSS class and a list of
            // sub-links, for the views to read from ViewBag.Navs. Paths.AdminTopicPost(null) and
            // Paths.AdminPagePost(null) link to the empty add forms, because the matching GET
            // actions show a blank item when par is missing.
            ViewBag.Navs = new List<AdminMainNavItem>() 
            {
                new AdminMainNavItem() 
                { 
                    Name = "首页", 
                    Link = Paths.Home, 
                    CssClass = "icon ico_class", 
                    LinkNavs = new List<AdminLinkNavItem>() 
                    {
                    }
                },
                new AdminMainNavItem() 
                { 
                    Name = "类别管理", 
                    Link = Paths.AdminClass, 
                    CssClass = "icon ico_folder", 
                    LinkNavs = new List<AdminLinkNavItem>() 
                    {
                        new AdminLinkNavItem() { Name = "栏目类别", Link = Paths.AdminClass },
                        new AdminLinkNavItem() { Name = "标签管理", Link = Paths.AdminTag } 
                    }
                },
                new AdminMainNavItem() 
                { 
                    Name = "内容管理", 
                    Link = Paths.AdminTopicList, 
                    CssClass = "icon ico_page", 
                    LinkNavs = new List<AdminLinkNavItem>() 
                    {
                        new AdminLinkNavItem() { Name = "添加主题", Link = Paths.AdminTopicPost(null) },
                        new AdminLinkNavItem() { Name = "主题管理", Link = Paths.AdminTopicList } ,
                        new AdminLinkNavItem() { Name = "添加单页", Link = Paths.AdminPagePost(null) } ,
                        new AdminLinkNavItem() { Name = "单页管理", Link = Paths.AdminPageList } 
                    }
                },
                new AdminMainNavItem() 
                { 
                    Name = "用户管理", 
                    Link = Paths.AdminUserList, 
                    CssClass = "icon ico_user", 
                    LinkNavs = new List<AdminLinkNavItem>() 
                    {
                        new AdminLinkNavItem() { Name = "用户等级设置", Link = Paths.AdminLevel },
                        new AdminLinkNavItem() { Name = "添加新用户", Link = Paths.AdminUserPost }, 
                        new AdminLinkNavItem() { Name = "用户管理", Link = Paths.AdminUserList } 
                    }
                },
                new AdminMainNavItem() 
                { 
                    Name = "安全设置", 
                    Link = Paths.AdminFilter, 
                    CssClass = "icon ico_filter", 
                    LinkNavs = new List<AdminLinkNavItem>() 
                    {
                        new AdminLinkNavItem() { Name = "过滤器设置", Link = Paths.AdminFilter },
                        new AdminLinkNavItem() { Name = "执行 SQL 语句", Link = Paths.AdminExecuteSql } 
                    }
                },
                new AdminMainNavItem() 
                { 
                    Name = "系统管理", 
                    Link = Paths.AdminSetting, 
                    CssClass = "icon ico_setting", 
                    LinkNavs = new List<AdminLinkNavItem>() 
                    {
                        new AdminLinkNavItem() { Name = "基本设置", Link = Paths.AdminSetting }, 
                        new AdminLinkNavItem() { Name = "主题管理", Link = Paths.AdminTheme }, 
                        new AdminLinkNavItem() { Name = "代码块管理", Link = Paths.AdminHtmlBlock } 
                    }
                }
            };
        }

        #endregion

        #region 方法

        /// <summary>
        /// 没有登录
        /// </summary>
        ActionResult NoLogin()
        {
            // This method is not public, so MVC does not expose it as an action. Every guarded
            // action returns this redirect when Switch.IsAdmin is false.
            return Redirect(Paths.AdminLogin);
        }

        #endregion

        #region 视图

        #region 登录

        /// <summary>
        /// Shows the login form without an admin check, since this is where NoLogin sends visitors.
        /// </summary>
        [HttpGet]
        public ActionResult Login()
        {
            return View(AdminTheme("Login"));
        }

        /// <summary>
        /// BLLUser.Login checks the credentials. On success the admin is sent to the topic list;
        /// otherwise a warning page shows the BLL message. There is no try/catch here, so an
        /// exception from Login does not go through RenderErrorPage.
        /// </summary>
        [HttpPost]
        public ActionResult Login(string uid, string pwd)
        {
            using (BLLUser bll = new BLLUser())
            {
                var loginResult = bll.Login(uid, pwd);
                if (loginResult.IsSuccess)
                {
                    return Redirect(Paths.AdminTopicList);
                }
                return RenderWarningPage(loginResult.Message);
            }
        }

        #endregion

        #region 类别管理

        /// <summary>
        /// One GET endpoint with three outcomes chosen by the query values. If delGuid is set, that
        /// category is deleted. Otherwise, if guid is set, that category is loaded into the edit
        /// form. If neither is set, a blank TbClass gives the add form. For example,
        /// ?guid=X&amp;delGuid=Y deletes Y and ignores X.
        /// </summary>
        public ActionResult Class(string guid, string delGuid)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                using (BLLClass bll = new BLLClass())
                {
                    if (string.IsNullOrWhiteSpace(delGuid))
                    {
                        TbClass classInfo = null;
                        if (string.IsNullOrWhiteSpace(guid))
                        {
                            classInfo = new TbClass();
                        }
                        else
                        {
                            // new Guid throws FormatException on a malformed string, and the catch
                            // below turns that into the error page. ResultModel is used without
                            // checking IsSuccess.
                            classInfo = bll.GetClass(new Guid(guid)).ResultModel;
                        }
                        return View(AdminTheme("Class"), new M_AdminClass() { Global = GlobalModel, AdminClassList = _adminClassList, ClassInfo = classInfo });
                    }
                    // Delete path. On success the success page links back to the category list.
                    var deleteClassResult = bll.DeleteClass(new Guid(delGuid));
                    if (deleteClassResult.IsSuccess)
                    {
                        return RenderSuccessPage(deleteClassResult.Message, Paths.AdminClass);
                    }
                    return RenderWarningPage(deleteClassResult.Message);
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// The add form is built from a new TbClass, so it posts Guid.Empty; that value means
        /// insert, and any other Guid updates that category. Insert and update receive the same
        /// fields, and update also takes the Guid as its first argument.
        /// </summary>
        [HttpPost]
        public ActionResult Class(M_AdminClass p)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                var guid = p.ClassInfo.Guid;
                using (BLLClass bll = new BLLClass())
                {
                    if (p.ClassInfo.Guid == Guid.Empty)
                    {
                        var insertResult = bll.InsertClass(p.ClassInfo.Name, p.ClassInfo.Local, p.ClassInfo.ListViewName, p.ClassInfo.InfoViewName, p.ClassInfo.IsUserPost, p.ClassInfo.IsPostReview, p.ClassInfo.PageSize, p.ClassInfo.Meta, p.ClassInfo.IsShow, p.ClassInfo.Sorting, p.ClassInfo.LimitPoints);
                        if (insertResult.IsSuccess)
                        {
                            return RenderSuccessPage(insertResult.Message, Paths.AdminClass);
                        }
                        return RenderWarningPage(insertResult.Message);
                    }
                    else
                    {
                        var updateResult = bll.UpdateClass(p.ClassInfo.Guid, p.ClassInfo.Name, p.ClassInfo.Local, p.ClassInfo.ListViewName, p.ClassInfo.InfoViewName, p.ClassInfo.IsUserPost, p.ClassInfo.IsPostReview, p.ClassInfo.PageSize, p.ClassInfo.Meta, p.ClassInfo.IsShow, p.ClassInfo.Sorting, p.ClassInfo.LimitPoints);
                        if (updateResult.IsSuccess)
                        {
                            return RenderSuccessPage(updateResult.Message, Paths.AdminClass);
                        }
                        return RenderWarningPage(updateResult.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        #endregion

        #region 标签管理

        /// <summary>
        /// op=refresh is checked before anything else and only clears the cached tag dictionary.
        /// The rest follows the same delete, edit or new pattern as Class, and also shows a paged
        /// tag list filtered by classGuid and isSys.
        /// </summary>
        public ActionResult Tag(string guid, string delGuid, string op, string classGuid, bool? isSys, int page = 1)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                using (BLLTag bll = new BLLTag())
                {
                    switch (op)
                    {
                        case "refresh":
                            {
                                // Setting the shared dictionary to null discards the cached tags.
                                // The message says the next page load rebuilds it.
                                DictInvoke.TagsDic = null;
                                return RenderSuccessPage("成功清除了标签字典，页面重新载入时会自动加载新的列表");
                            }
                    }
                    if (string.IsNullOrWhiteSpace(delGuid))
                    {
                        // An empty classGuid leaves the filter null. isSys is passed on as given,
                        // including null.
                        Guid? classGuidFilter = null;
                        if (!string.IsNullOrWhiteSpace(classGuid))
                        {
                            classGuidFilter = new Guid(classGuid);
                        }
                        // Tags are listed with OrderMode.Last. ListNumber from this result is the
                        // total that feeds the pager below.
                        var listTagResult = bll.SelectTag(classGuidFilter, isSys, TempPageSize, page, OrderMode.Last);
                        TbTag tag = null;
                        if (string.IsNullOrWhiteSpace(guid))
                        {
                            tag = new TbTag();
                        }
                        else
                        {
                            tag = bll.GetTag(new Guid(guid), null).ResultModel;
                        }
                        // The pager URL keeps the current filters and leaves {0} for PagerUtil to
                        // fill with page numbers. For example, an empty classGuid with isSys true
                        // gives ?classGuid=&isSys=True&page={0}; with isSys null the isSys value
                        // is empty.
                        return View(AdminTheme("Tag"), new M_AdminTag()
                            {
                                Global = GlobalModel,
                                AdminClassList = _adminClassList,
                                TagList = listTagResult.ResultModel,
                                Pager = new PagerUtil().Make(listTagResult.ListNumber, page, TempPageSize, Paths.AdminTag + "?classGuid=" + HttpUtility.UrlEncode(classGuid) + "&isSys=" + isSys + "&page={0}"),
                                TagInfo = tag
                            }
                        );
                    }
                    var deleteTagResult = bll.DeleteTag(new Guid(delGuid));
                    if (deleteTagResult.IsSuccess)
                    {
                        return RenderSuccessPage(deleteTagResult.Message, Paths.AdminTag);
                    }
                    return RenderWarningPage(deleteTagResult.Message);
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// Guid.Empty inserts a tag; any other Guid updates that tag. ClassGuid, IsSys and Sorting
        /// are passed on both paths, so an edit can also move the tag to another class.
        /// </summary>
        [HttpPost]
        public ActionResult Tag(M_AdminTag p)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                var guid = p.TagInfo.Guid;
                using (BLLTag bll = new BLLTag())
                {
                    if (guid == Guid.Empty)
                    {
                        var insertResult = bll.InsertTag(p.TagInfo.ClassGuid, p.TagInfo.Name, p.TagInfo.IsSys, p.TagInfo.Sorting);
                        if (insertResult.IsSuccess)
                        {
                            return RenderSuccessPage(insertResult.Message, Paths.AdminTag);
                        }
                        return RenderWarningPage(insertResult.Message);
                    }
                    else
                    {
                        var updateResult = bll.UpdateTag(p.TagInfo.Guid, p.TagInfo.ClassGuid, p.TagInfo.Name, p.TagInfo.IsSys, p.TagInfo.Sorting);
                        if (updateResult.IsSuccess)
                        {
                            return RenderSuccessPage(updateResult.Message, Paths.AdminTag);
                        }
                        return RenderWarningPage(updateResult.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        #endregion

        #region 等级设置

        /// <summary>
        /// Same delete, edit or new pattern as Class. The full level list comes from SelectLevel
        /// without paging, which is why Pager is null.
        /// </summary>
        public ActionResult Level(string guid, string delGuid)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                using (BLLLevel bll = new BLLLevel())
                {
                    if (string.IsNullOrWhiteSpace(delGuid))
                    {
                        TbLevel level = null;
                        if (string.IsNullOrWhiteSpace(guid))
                        {
                            level = new TbLevel();
                        }
                        else
                        {
                            level = bll.GetLevel(new Guid(guid)).ResultModel;
                        }
                        return View(AdminTheme("Level"), new M_AdminLevel()
                        {
                            Global = GlobalModel,
                            AdminClassList = _adminClassList,
                            LevelList = bll.SelectLevel().ResultModel,
                            LevelInfo = level,
                            Pager = null
                        });
                    }
                    var deleteLevelResult = bll.DeleteLevel(new Guid(delGuid));
                    if (deleteLevelResult.IsSuccess)
                    {
                        return RenderSuccessPage(deleteLevelResult.Message,Paths.AdminLevel);
                    }
                    return RenderWarningPage(deleteLevelResult.Message);
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// Key is passed only on insert. UpdateLevel receives only the name and PointsLine, so a
        /// Key in the edit form is not sent when updating.
        /// </summary>
        [HttpPost]
        public ActionResult Level(M_AdminLevel p)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                var guid = p.LevelInfo.Guid;
                using (BLLLevel bll = new BLLLevel())
                {
                    if (guid == Guid.Empty)
                    {
                        var insertLevelResult = bll.InsertLevel(p.LevelInfo.Key, p.LevelInfo.Name, p.LevelInfo.PointsLine);
                        if (insertLevelResult.IsSuccess)
                        {
                            return RenderSuccessPage(insertLevelResult.Message, Paths.AdminLevel);
                        }
                        return RenderWarningPage(insertLevelResult.Message);
                    }
                    else
                    {
                        var updateLevelResult = bll.UpdateLevel(p.LevelInfo.Guid, p.LevelInfo.Name, p.LevelInfo.PointsLine);
                        if (updateLevelResult.IsSuccess)
                        {
                            return RenderSuccessPage(updateLevelResult.Message, Paths.AdminLevel);
                        }
                        return RenderWarningPage(updateLevelResult.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        #endregion

        #region 敏感词过滤

        /// <summary>
        /// Lists filter entries one page at a time using the page query value; delGuid deletes one
        /// entry instead. There is no edit form here, only add and delete.
        /// </summary>
        public ActionResult Filter(string delGuid, int page = 1)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                using (BLLFilter bll = new BLLFilter())
                {
                    if (string.IsNullOrWhiteSpace(delGuid))
                    {
                        var bllResult = bll.SelectFilter(TempPageSize, page);
                        return View(AdminTheme("Filter"), new M_AdminFilter()
                        {
                            Global = GlobalModel,
                            AdminClassList = _adminClassList,
                            FilterList = bllResult.ResultModel,
                            Pager = new PagerUtil().Make(bllResult.ListNumber, page, TempPageSize, Paths.AdminFilter + "?page={0}")
                        });
                    }
                    var deleteFilter = bll.DeleteFilter(new Guid(delGuid));
                    if (deleteFilter.IsSuccess)
                    {
                        return RenderSuccessPage(deleteFilter.Message, Paths.AdminFilter);
                    }
                    return RenderWarningPage(deleteFilter.Message);
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// ValidateInput(false) turns off ASP.NET request validation for this post, so the text
        /// field may contain characters such as &lt; and &gt; without the request being rejected.
        /// Only the text form field is read and passed to InsertFilter.
        /// </summary>
        [HttpPost, ValidateInput(false)]
        public ActionResult Filter(FormCollection p)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                using (BLLFilter bll = new BLLFilter())
                {
                    var insertFilter = bll.InsertFilter(p["text"]);
                    if (insertFilter.IsSuccess)
                    {
                        return RenderSuccessPage(insertFilter.Message, Paths.AdminFilter);
                    }
                    return RenderWarningPage(insertFilter.Message);
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        #endregion

        #region 用户管理

        /// <summary>
        /// Paging uses the base class PageCurr rather than a page parameter. key is a search value
        /// passed to SelectUser and repeated, URL-encoded, in the pager URL so that moving between
        /// pages keeps the search. If delguid is set, that user is deleted instead.
        /// </summary>
        public ActionResult UserList(string guid, string delguid, string key)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                using (BLLUser bll = new BLLUser())
                {
                    if (string.IsNullOrWhiteSpace(delguid))
                    {
                        var bllResult = bll.SelectUser(key, null, null, TempPageSize, PageCurr);
                        return View(AdminTheme("UserList"), new M_AdminUserList()
                        {
                            Global = GlobalModel,
                            AdminClassList = _adminClassList,
                            UserList = bllResult.ResultModel,
                            Pager = new PagerUtil().Make(bllResult.ListNumber, PageCurr, TempPageSize, Paths.AdminUserList + "?key=" + HttpUtility.UrlEncode(key) + "&page={0}")
                        });
                    }
                    var deleteUserResult = bll.DeleteUser(new Guid(delguid));
                    if (deleteUserResult.IsSuccess)
                    {
                        return RenderSuccessPage(deleteUserResult.Message, Paths.AdminUserList);
                    }
                    return RenderWarningPage(deleteUserResult.Message);
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// With no guid, the UserAdd view opens with a blank TbUser. With a guid, the UserEdit view
        /// opens with that user, or a warning page appears when GetUser reports failure. Both views
        /// use the same model type.
        /// </summary>
        public ActionResult UserPost(string guid)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                if (string.IsNullOrWhiteSpace(guid))
                {
                    return View(AdminTheme("UserAdd"), new M_AdminUserPost()
                     {
                         Global = GlobalModel,
                         AdminClassList = _adminClassList,
                         UserInfo = new TbUser()
                     }
                 );
                }
                using (BLLUser bll = new BLLUser())
                {
                    var bllResult = bll.GetUser(new Guid(guid));
                    if (bllResult.IsSuccess)
                    {
                        return View(AdminTheme("UserEdit"), new M_AdminUserPost()
                        {
                            Global = GlobalModel,
                            AdminClassList = _adminClassList,
                            UserInfo = bllResult.ResultModel
                        });
                    }
                    return RenderWarningPage(bllResult.Message);
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// Guid.Empty means a new user is created through Register. The confirmation password comes
        /// straight from the chkpwd form field, not from the bound model.
        /// </summary>
        [HttpPost]
        public ActionResult UserPost(M_AdminUserPost p)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                var guid = p.UserInfo.Guid;
                using (BLLUser bll = new BLLUser())
                {
                    if (guid == Guid.Empty)
                    {
                        var createBllResult = bll.Register(p.UserInfo.Username, p.UserInfo.Email, p.UserInfo.Nickname, p.UserInfo.Password, Request.Form["chkpwd"], false);
                        if (createBllResult.IsSuccess)
                        {
                            return RenderSuccessPage(createBllResult.Message, Paths.AdminUserList);
                        }
                        return RenderWarningPage(createBllResult.Message);
                    }
                    else
                    {
                        // An edit is saved in two calls, in this order: first the profile fields
                        // and the uploaded faceImage file, then the IsAdmin, IsVerify and IsAuthen
                        // switches. The switches are written only if the profile update succeeded.
                        // If the switch update fails, a warning appears, but this method does not
                        // undo the profile change.
                        var updateInfoBLLResult = bll.UpdateUserInfo(p.UserInfo.Guid, p.UserInfo.Nickname, p.UserInfo.IDCard, p.UserInfo.Mobile, p.UserInfo.RealName, Request.Files["faceImage"]);
                        if (updateInfoBLLResult.IsSuccess)
                        {
                            var updateSwitchBllResult = bll.UpdateUserSwitch(p.UserInfo.Guid, p.UserInfo.IsAdmin, p.UserInfo.IsVerify, p.UserInfo.IsAuthen);
                            if (updateSwitchBllResult.IsSuccess)
                            {
                                // The success page shows the message from the profile update, not
                                // the one from the switch update.
                                return RenderSuccessPage(updateInfoBLLResult.Message, Paths.AdminUserList);
                            }
                            return RenderWarningPage(updateSwitchBllResult.Message);
                        }
                        return RenderWarningPage(updateInfoBLLResult.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        #endregion

        #region 系统设置

        /// <summary>
        /// The settings view is rendered without a model.
        /// </summary>
        public ActionResult Setting()
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                return View(AdminTheme("Setting"));
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// Request validation is off so that text fields such as the registration mail content can
        /// hold markup. Every setting is read by field name from one form post: boolean and integer
        /// fields go through the GetBoolean and GetInt32 helpers, and the logo file comes from
        /// Request.Files.
        /// </summary>
        [HttpPost, ValidateInput(false)]
        public ActionResult Setting(FormCollection p)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                using (BLLSetting bll = new BLLSetting())
                {
                    var saveSetting = bll.SaveSetting(p["name"], p["intro"], p.GetBoolean("topicVerify"), p.GetBoolean("replyVerify"), p.GetInt32("topicMinLength"), p.GetInt32("topicContentMinLength"), p.GetInt32("replyContentMinLength"), p.GetInt32("topicPageSize"), p.GetInt32("replyPageSize"), p.GetInt32("globalLastNumber"), p.GetInt32("TopicPostPoints"), p.GetInt32("editTimeHours"), p["mailServerHost"], p.GetInt32("mailServerPort"), p["mailServerUid"], p["mailServerPwd"], p["mailServerFrom"], p["regMailContent"], p.GetInt32("regPostMinute"), Request.Files["logo"]);
                    if (saveSetting.IsSuccess)
                    {
                        // ReloadSettingConfig is called only after a successful save. A failed
                        // save goes straight to the warning page without reloading.
                        ReloadSettingConfig();
                        return RenderSuccessPage(saveSetting.Message, Paths.AdminSetting);
                    }
                    return RenderWarningPage(saveSetting.Message);
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// Without set, this lists each subfolder of Content/Themes as a theme. With set, it saves
        /// that name as the current theme, reloads the current theme config and redirects back to
        /// the list. Unlike the other admin actions it has no try/catch, so an exception such as a
        /// missing themes folder does not go through RenderErrorPage.
        /// </summary>
        public ActionResult Theme(string set)
        {
            if (!Switch.IsAdmin)
            {
                return NoLogin();
            }
            if (string.IsNullOrWhiteSpace(set))
            {
                List<M_AdminThemeFolderItem> folders = new List<M_AdminThemeFolderItem>();
                // AppendTrailingSlash ensures a single slash before Content. For example, an
                // ApplicationPath of "/" gives "/Content/Themes", and "/app" gives
                // "/app/Content/Themes".
                var themesPath = string.Format("{0}Content/Themes",VirtualPathUtility.AppendTrailingSlash(Request.ApplicationPath));
                // Server.MapPath turns the virtual path into a disk path, because Directory works
                // on physical folders.
                var themesFolders = Directory.GetDirectories(Server.MapPath(themesPath));
                foreach (var item in themesFolders)
                {
                    // FolderPath stays virtual: themesPath plus the folder name, for example
                    // "/Content/Themes/Default". ThemeConfig is built from the folder name alone.
                    var themesDi = new DirectoryInfo(item);                    
                    folders.Add(
                        new M_AdminThemeFolderItem()
                        {
                            FolderName = themesDi.Name,
                            FolderPath = string.Format("{0}/{1}", themesPath, themesDi.Name),
                            Config = new ThemeConfig(themesDi.Name)
                        }
                    );
                }
                // CurrThemeName comes from the currently loaded theme config, so the view can mark
                // which folder is active.
                return View(
                    AdminTheme("Theme"),
                    new M_AdminTheme()
                    {
                        Global = GlobalModel,
                        AdminClassList = _adminClassList,
                        Folders = folders,
                        CurrThemeName = CurrThemeConfig.ThemeName
                    }
                );
            }
            using (BLLSetting bll = new BLLSetting())
            {
                var bllResult = bll.SaveTheme(set);
                if (bllResult.IsSuccess)
                {
                    // The theme config is reloaded before the redirect, so the list page then
                    // reports the newly saved theme as current.
                    ReloadCurrThemeConfig();
                    return Redirect(Paths.AdminTheme);
                }
                return RenderWarningPage(bllResult.Message);
            }
        }

        #endregion

        #region 代码块设置

        /// <summary>
        /// Same delete, edit or new pattern as Class, with a paged list of code blocks that uses
        /// the page query value.
        /// </summary>
        [HttpGet]
        public ActionResult HtmlBlock(string delGuid, string guid, int page = 1)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                using (BLLHtmlBlock bll = new BLLHtmlBlock())
                {
                    if (string.IsNullOrWhiteSpace(delGuid))
                    {
                        TbHtmlBlock htmlBlockInfo = null;
                        if (string.IsNullOrWhiteSpace(guid))
                        {
                            htmlBlockInfo = new TbHtmlBlock();
                        }
                        else
                        {
                            htmlBlockInfo = bll.GetHtmlBlock(new Guid(guid)).ResultModel;
                        }
                        var bllResult = bll.SelectHtmlBlock(TempPageSize, page);
                        return View(
                            AdminTheme("HtmlBlock"),
                            new M_AdminHtmlBlock()
                            {
                                Global = GlobalModel,
                                HtmlBlockInfo = htmlBlockInfo,
                                AdminClassList = _adminClassList,
                                HtmlBlockList = bllResult.ResultModel,
                                Pager = new PagerUtil().Make(bllResult.ListNumber, page, TempPageSize, Paths.AdminHtmlBlock + "?page={0}")
                            }
                        );
                    }
                    var deleteHtmlBlockResult = bll.DeleteHtmlBlock(new Guid(delGuid));
                    if (deleteHtmlBlockResult.IsSuccess)
                    {
                        return RenderSuccessPage(deleteHtmlBlockResult.Message, Paths.AdminHtmlBlock);
                    }
                    return RenderWarningPage(deleteHtmlBlockResult.Message);
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// Request validation is off because Code holds raw HTML. Guid.Empty inserts a block with
        /// Name and Code; any other Guid updates that block.
        /// </summary>
        [ValidateInput(false)]
        [HttpPost]
        public ActionResult HtmlBlock(M_AdminHtmlBlock p)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                using (BLLHtmlBlock bll = new BLLHtmlBlock())
                {
                    var guid = p.HtmlBlockInfo.Guid;
                    if (guid == Guid.Empty)
                    {
                        var insertHtmlBlockResult = bll.InsertHtmlBlock(p.HtmlBlockInfo.Name, p.HtmlBlockInfo.Code);
                        if (insertHtmlBlockResult.IsSuccess)
                        {
                            return RenderSuccessPage(insertHtmlBlockResult.Message, Paths.AdminHtmlBlock);
                        }
                        return RenderWarningPage(insertHtmlBlockResult.Message);
                    }
                    else
                    {
                        var updateHtmlBlockResult = bll.UpdateHtmlBlock(p.HtmlBlockInfo.Guid, p.HtmlBlockInfo.Name, p.HtmlBlockInfo.Code);
                        if (updateHtmlBlockResult.IsSuccess)
                        {
                            return RenderSuccessPage(updateHtmlBlockResult.Message, Paths.AdminHtmlBlock);
                        }
                        return RenderWarningPage(updateHtmlBlockResult.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        #endregion

        #region 主题管理

        /// <summary>
        /// Filters topics by class, author, verify state and keyword, newest first (OrderMode.New),
        /// and pages them with PageCurr. An empty classGuid or userGuid leaves that filter null; a
        /// malformed one throws and ends on the error page.
        /// </summary>
        public ActionResult TopicList(string classGuid, string userGuid, bool? verify, string key)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                using (BLLMessage bll = new BLLMessage())
                {
                    Guid? classGuidFilter = null;
                    if (!string.IsNullOrWhiteSpace(classGuid))
                    {
                        classGuidFilter = new Guid(classGuid);
                    }
                    Guid? userGuidFilter = null;
                    if (!string.IsNullOrWhiteSpace(userGuid))
                    {
                        userGuidFilter = new Guid(userGuid);
                    }
                    var bllResult = bll.SelectTopic(classGuidFilter, userGuidFilter, verify, key, TempPageSize, PageCurr, OrderMode.New);
                    // The pager URL joins its parameters with "&amp;", adds pageSize, and
                    // URL-encodes only key. For example, with classGuid C, no userGuid, verify
                    // null and TempPageSize 20, it reads
                    // ?classGuid=C&amp;userGuid=&amp;verify=&amp;key=…&amp;pageSize=20&amp;page={0}.
                    return View(AdminTheme("TopicList"), new M_AdminTopicList()
                    {
                        Global = GlobalModel,
                        AdminClassList = _adminClassList,
                        TopicList = bllResult.ResultModel,
                        Pager = new PagerUtil().Make(bllResult.ListNumber, PageCurr, TempPageSize, Paths.AdminTopicList + "?classGuid=" + classGuid + "&amp;userGuid=" + userGuid + "&amp;verify=" + verify + "&amp;key=" + key.UrlEncode() + "&amp;pageSize=" + TempPageSize + "&amp;page={0}")
                    });
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// Runs a bulk action on the topics ticked in the list; mode chooses move, delete or
        /// verify. The guid field holds comma-separated GUIDs, because FormCollection.Get returns
        /// several posted values of the same name joined by commas.
        /// </summary>
        [HttpPost]
        public ActionResult TopicList(string mode, FormCollection p)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                var guid = p.Get("guid");
                // If nothing was ticked, the guid field is missing or empty and no action runs.
                if (string.IsNullOrWhiteSpace(guid))
                {
                    return RenderWarningPage("没有任何需要操作的信息");
                }
                var guids = guid.Split(',');
                using (BLLMessage bll = new BLLMessage())
                {
                    switch (mode)
                    {
                        case "move":
                            {
                                // toClassGuid is parsed again on each pass. moveCount counts only
                                // the moves the BLL reports as successful; failed items are
                                // skipped and not listed.
                                var moveCount = 0;
                                // A malformed GUID throws inside the loop. Items before it have
                                // already been processed when the error page appears.
                                foreach (var item in guids)
                                {
                                    var moveResult = bll.MoveTopicClass(new Guid(item), new Guid(p.Get("toClassGuid")));
                                    if (moveResult.IsSuccess)
                                    {
                                        moveCount++;
                                    }
                                }
                                return RenderSuccessPage(string.Format("成功移动了 {0} 条信息", moveCount));
                            }
                        case "delete":
                            {
                                // deleteCount adds the ResultModel of each successful DeleteTopic
                                // rather than one per item, so the message shows the totals the
                                // BLL returns, and these may differ from the number of GUIDs.
                                var deleteCount = 0;
                                foreach (var item in guids)
                                {
                                    var deleteResult = bll.DeleteTopic(new Guid(item), null);
                                    if (deleteResult.IsSuccess)
                                    {
                                        deleteCount += deleteResult.ResultModel;
                                    }
                                }
                                return RenderSuccessPage(string.Format("成功删除了 {0} 条信息", deleteCount));
                            }
                        case "verify":
                            {
                                // UpdateTopicVerify takes only the GUID. The message describes it
                                // as changing the verify state, and each success adds one.
                                var verifyCount = 0;
                                foreach (var item in guids)
                                {
                                    var verifyResult = bll.UpdateTopicVerify(new Guid(item));
                                    if (verifyResult.IsSuccess)
                                    {
                                        verifyCount++;
                                    }
                                }
                                return RenderSuccessPage(string.Format("成功改变了 {0} 条信息的审核状态", verifyCount));
                            }
                    }
                    // Any other mode value, including null, falls through to this warning.
                    return RenderWarningPage("模式错误");
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// par is the topic GUID. When par is blank or GetTopic yields no model, a new TbTopic
        /// gives an empty add form. A malformed par throws and shows the error page.
        /// </summary>
        [HttpGet]
        public ActionResult TopicPost(string par)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                using (BLLMessage bll = new BLLMessage())
                {
                    TbTopic topicInfo = null;
                    if (!string.IsNullOrWhiteSpace(par))
                    {
                        topicInfo = bll.GetTopic(new Guid(par), null).ResultModel;
                    }
                    if (topicInfo == null)
                    {
                        topicInfo = new TbTopic();
                    }
                    return View(AdminTheme("TopicPost"), new M_AdminTopicPost() { Global = GlobalModel, AdminClassList = _adminClassList, TopicInfo = topicInfo });
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// Request validation is off because Content may carry HTML. Insert and update both pass
        /// LoginUser.Guid, the logged-in admin, together with the title, content and both prices.
        /// Only insert passes ClassGuid; moving a topic to another class is done through the move
        /// mode of the TopicList post.
        /// </summary>
        [HttpPost, ValidateInput(false)]
        public ActionResult TopicPost(M_AdminTopicPost p)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                using (BLLMessage bll = new BLLMessage())
                {
                    var guid = p.TopicInfo.Guid;
                    if (guid == Guid.Empty)
                    {
                        var insertResult = bll.InsertTopic(p.TopicInfo.ClassGuid, p.TopicInfo.Topic, p.TopicInfo.Content, p.TopicInfo.GoldsPrice, p.TopicInfo.PointsPrice, LoginUser.Guid);
                        if (insertResult.IsSuccess)
                        {
                            return RenderSuccessPage(insertResult.Message, Paths.AdminTopicList);
                        }
                        return RenderWarningPage(insertResult.Message);
                    }
                    else
                    {
                        var updateResult = bll.UpdateTopic(p.TopicInfo.Guid, p.TopicInfo.Topic, p.TopicInfo.Content, p.TopicInfo.GoldsPrice, p.TopicInfo.PointsPrice, LoginUser.Guid);
                        if (updateResult.IsSuccess)
                        {
                            return RenderSuccessPage(updateResult.Message, Paths.AdminTopicList);
                        }
                        return RenderWarningPage(updateResult.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        #endregion

        #region 直接执行 SQL 语句

        /// <summary>
        /// Only shows the form; the statements are run by the POST action.
        /// </summary>
        public ActionResult ExecuteSql()
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                return View(AdminTheme("ExecuteSql"));
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// Before any SQL runs, the user must pass Switch.IsAdmin, and the posted pwd must match
        /// the stored password of the logged-in admin, checked by PasswordUtil.CheckPassword. The
        /// sql must also be non-blank.
        /// </summary>
        [HttpPost]
        public ActionResult ExecuteSql(string pwd, string sql)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                if (!PasswordUtil.CheckPassword(LoginUser.Password, pwd))
                {
                    return RenderWarningPage("管理员密码错误");
                }
                if (string.IsNullOrWhiteSpace(sql))
                {
                    return RenderWarningPage("请设置 SQL 语句");
                }
                using (_BLLBase bll = new _BLLBase())
                {
                    var count = 0;
                    // The text is split at every semicolon, and each non-blank piece is run in
                    // order as a separate ExecuteSqlCommand call on the DB context of a _BLLBase.
                    var arr = sql.Split(';');
                    foreach (var item in arr)
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {
                            // count is increased before execution, so on failure it is the 1-based
                            // position of the failing piece among the non-blank pieces. For
                            // example, "A; ;B" runs A as part 1, skips the blank piece, and
                            // reports part 2 if B fails. Pieces that ran before the failure are
                            // not undone here.
                            count++;
                            try
                            {
                                bll.DB.Database.ExecuteSqlCommand(item);
                            }
                            catch
                            {
                                return RenderWarningPage(string.Format("语句执行到第 {0} 部分的时候出错了", count));
                            }
                        }
                    }
                    // On success, count is the number of non-blank pieces run; the message calls
                    // them lines.
                    return RenderSuccessPage(string.Format("已执行 {0} 行语句", count));
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        #endregion

        #region 系统单页面管理

        /// <summary>
        /// Works on the DB context directly instead of through a BLL. Without delguid it lists
        /// pages ordered by Sorting; with delguid it deletes that page.
        /// </summary>
        public ActionResult PageList(string delguid)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                if (string.IsNullOrWhiteSpace(delguid))
                {
                    // Skip and Take page the list using PageCurr. For example, PageCurr 3 and
                    // TempPageSize 20 skip 40 rows and take rows 41 to 60. The pager total is a
                    // separate Count() over all pages.
                    var data = DB.TbPage.OrderBy(w => w.Sorting).Skip((PageCurr - 1) * TempPageSize).Take(TempPageSize).ToList();
                    return View(AdminTheme("PageList"), new M_AdminPageList()
                    {
                        Global = GlobalModel,
                        AdminClassList = _adminClassList,
                        PageList = data,
                        Pager = new PagerUtil().Make(DB.TbPage.Count(), PageCurr, TempPageSize, Paths.AdminPageList + "?page={0}")
                    });
                }
                else
                {
                    var guid = new Guid(delguid);
                    // SingleOrDefault returns null when no page has this Guid, which is handled
                    // below. It throws if more than one page matches, and that ends on the error
                    // page.
                    var data = DB.TbPage.SingleOrDefault(w => w.Guid == guid);
                    if (data == null)
                    {
                        return RenderWarningPage("要删除的页面未找到");
                    }
                    DB.TbPage.Remove(data);
                    DB.SaveChanges();
                    // Unlike the other deletes, this success page has no return link.
                    return RenderSuccessPage("页面删除成功");
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// par may be either a page GUID or its Local value. The first page matching either one is
        /// opened for editing; if none matches, an empty add form appears.
        /// </summary>
        [HttpGet]
        public ActionResult PagePost(string par)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                TbPage data = null;
                if (!string.IsNullOrWhiteSpace(par))
                {
                    Guid pageGuid;
                    // When par is not a GUID, TryParse leaves pageGuid as Guid.Empty, so the match
                    // falls to Local unless a page has an empty Guid.
                    Guid.TryParse(par, out pageGuid);
                    data = DB.TbPage.FirstOrDefault(w => w.Guid == pageGuid || w.Local == par);
                }
                return View(AdminTheme("PagePost"), new M_AdminPagePost()
                {
                    Global = GlobalModel,
                    AdminClassList = _adminClassList,
                    PageInfo = data == null ? new TbPage() : data
                });
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        /// <summary>
        /// Request validation is off because Content may carry HTML. Guid.Empty inserts a page
        /// through BLLPage; otherwise the page with that Guid is updated, including its Local
        /// value.
        /// </summary>
        [HttpPost, ValidateInput(false)]
        public ActionResult PagePost(M_AdminPagePost p)
        {
            try
            {
                if (!Switch.IsAdmin)
                {
                    return NoLogin();
                }
                using (BLLPage bll = new BLLPage())
                {
                    var guid = p.PageInfo.Guid;
                    if (guid == Guid.Empty)
                    {
                        var insertResult = bll.InsertPage(p.PageInfo.Local, p.PageInfo.Title, p.PageInfo.Content, p.PageInfo.Sorting, p.PageInfo.IsShow);
                        if (insertResult.IsSuccess)
                        {
                            return RenderSuccessPage(insertResult.Message, Paths.AdminPageList);
                        }
                        return RenderWarningPage(insertResult.Message);
                    }
                    else
                    {
                        var updateResult = bll.UpdatePage(p.PageInfo.Guid, p.PageInfo.Local, p.PageInfo.Title, p.PageInfo.Content, p.PageInfo.Sorting, p.PageInfo.IsShow);
                        if (updateResult.IsSuccess)
                        {
                            return RenderSuccessPage(updateResult.Message, Paths.AdminPageList);
                        }
                        return RenderWarningPage(updateResult.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        #endregion
        #endregion
    }
}
