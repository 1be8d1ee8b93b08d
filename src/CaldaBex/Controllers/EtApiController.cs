/*
 * Serves the site's public pages and a small plain-text posting API over MVC. EtApiController
 * answers text requests: Check reports whether a topic title already exists, and DataPost
 * authenticates a user by name and password, resolves a class and inserts a topic, replying with
 * bracketed status markers. HomeController renders themed views for the topic list, tags, classes,
 * topic detail and static pages, and handles registration, login, password reset, logout, captcha
 * images and editor uploads. Most actions open a business-layer object in a using block and turn
 * exceptions into an error page, while GlobalModel, PageCurr, LoginUser, Switch and DB come from
 * _ControllerBase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CaldaBex.BLL;
using CaldaBex.Common;
using CaldaBex.Common.Utils;
using CaldaBex.Data;
using CaldaBex.Models;

namespace CaldaBex.Controllers
{
    public class EtApiController : _ControllerBase
    {
        /// <summary>
        /// Answers with bare marker strings rather than a view, so callers parse the text: "[yes]"
        /// when at least one topic has exactly this title, "[no]" otherwise, and an [err]...[/err]
        /// block when the title is blank.
        /// </summary>
        public string Check(string topic)
        {
            if (string.IsNullOrWhiteSpace(topic)) return "[err]参数未设置[/err]";

            using (var db = new _BLLBase())
            {
                if (db.DB.TbTopic.Count(w => w.Topic == topic) > 0)
                {
                    return "[yes]";
                }
                return "[no]";
            }
        }

        [HttpPost]
        [ValidateInput(false)]
        public string DataPost(string topic, string content, string username, string password, string classGuid)
        {
            // Only these four fields are required; classGuid is not checked here and is left to
            // the class lookup below, which answers with its own error when nothing matches.
            if (string.IsNullOrWhiteSpace(topic) || string.IsNullOrWhiteSpace(content) ||
                string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                return "[err]参数未设置[/err]";
            }

            using (var db = new BLLMessage())
            {
                // SingleOrDefault yields null when no user has this name, which gives the
                // not-found reply, and throws if more than one row matches.
                TbUser u = db.DB.TbUser.SingleOrDefault(w => w.Username == username);
                if (u == null)
                {
                    return "[err]用户未找到[/err]";
                }
                // The stored password value is compared with the submitted one through
                // PasswordUtil, so the stored form is whatever that utility expects.
                if (!PasswordUtil.CheckPassword(u.Password, password))
                {
                    return "[err]用户密码错误[/err]";
                }
                // The request's classGuid is matched against the class's Local field, not its
                // Guid; the class's real Guid is what InsertTopic receives.
                TbClass c = DB.TbClass.SingleOrDefault(w => w.Local == classGuid);
                if (c == null)
                {
                    return "[err]类别未找到[/err]";
                }
                // Inserts with zero for both numeric arguments and the authenticated user's Guid
                // as author; on failure the business layer's message is wrapped in the error
                // markers.
                BLLResult<TbTopic> re = db.InsertTopic(c.Guid, topic, content, 0, 0, u.Guid);
                if (re.IsSuccess)
                {
                    return "1[ok]";
                }
                return "[err]" + re.Message + "[/err]";
            }
        }
    }

    public class HomeController : _ControllerBase
    {
        public object T()
        {
            return null;
        }

        public ActionResult Index(string key)
        {
            try
            {
                using (var db = new BLLMessage())
                {
                    // A configured page size below 1, such as 0 when the setting is missing or
                    // invalid, falls back to TempPageSize.
                    int ps = Cfg.GetInt(SettingConfigValue.TopicPageSize);
                    if (ps < 1) ps = TempPageSize;
                    BLLResult<List<TbTopic>> mlist = db.SelectTopic(null, null, true, key, ps, PageCurr, OrderMode.Last);
                    // The second format argument is the literal text {0}, so the template keeps a
                    // {0} slot for the page number; with a Home path of "/" and key "abc" it
                    // becomes "/?key=abc&amp;page={0}".
                    var pager = new PagerUtil().Make(mlist.ListNumber, PageCurr, ps, string.Format("{0}?key={2}&amp;page={1}", Paths.Home, "{0}",
                        FormatUtil.UrlEncode(key)));

                    // A non-empty key switches paging to the tag URL, and if a tag with exactly
                    // this name exists, its class becomes the current class for the layout.
                    if (!string.IsNullOrWhiteSpace(key))
                    {
                        pager = new PagerUtil().Make(mlist.ListNumber, PageCurr, ps, string.Format("{0}?page={1}", Paths.Tag(FormatUtil.UrlEncode(key)), "{0}"));
                        TbTag tag = DB.TbTag.SingleOrDefault(w => w.Name == key);
                        if (tag != null)
                        {
                            GlobalModel.CurrClassInfo = DB.TbClass.SingleOrDefault(w => w.Guid == tag.ClassGuid);
                        }
                    }

                    return View(WebTheme("Home/Index"), new M_HomeIndex
                    {
                        Global = GlobalModel,
                        TopicList = mlist.ResultModel,
                        Pager = pager,
                        SearchKey = key
                    });
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        public ActionResult Reg()
        {
            try
            {
                return View(WebTheme("Home/Reg"));
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        [HttpPost]
        public ActionResult Reg(FormCollection p)
        {
            try
            {
                using (var db = new BLLUser())
                {
                    // Passes the form fields straight through, including the confirmation
                    // password, so matching and validation happen inside Register; the final true
                    // differs from the false used for the default admin in Login.
                    BLLResult<TbUser> re = db.Register(p["username"], p["email"], p["nickname"], p["password"], p["chkpassword"], true);
                    if (re.IsSuccess)
                    {
                        return RenderSuccessPage(re.Message, Paths.Home);
                    }
                    return RenderWarningPage(re.Message);
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        public ActionResult Login()
        {
            try
            {
                return View(WebTheme("Home/Login"));
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        [HttpPost]
        public ActionResult Login(string username, string password, string url)
        {
            try
            {
                using (var db = new BLLUser())
                {
                    // Runs before credentials are checked: when no users exist at all, the first
                    // login attempt creates an "Admin" account with the configured default
                    // password and then updates its switches, so the very first login on an empty
                    // database can use those credentials.
                    if (db.CountUser().ResultModel == 0)
                    {
                        var registerResult = db.Register("Admin", "master@site.example", "Administrator", WebConfig.DefaultAdminPassword, WebConfig.DefaultAdminPassword, false);
                        if (registerResult.IsSuccess)
                        {
                            db.UpdateUserSwitch(registerResult.ResultModel.Guid, true, true, false);
                        }
                    }
                    // The return URL is kept only when it is non-empty and either local or
                    // starting with the Home path, case-insensitively; anything else becomes the
                    // Home path.
                    if (string.IsNullOrWhiteSpace(url) || !(Url.IsLocalUrl(url) || url.StartsWith(Paths.Home, StringComparison.OrdinalIgnoreCase)))
                    {
                        url = Paths.Home;
                    }

                    // Redirect happens only on success; a failed login shows the business layer's
                    // message.
                    BLLResult<TbUser> result = db.Login(username, password);
                    if (result.IsSuccess)
                    {
                        return Redirect(url);
                    }
                    return RenderWarningPage(result.Message);
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        [HttpGet]
        public ActionResult OtherLogin()
        {
            return View(WebTheme("Home/OtherLogin"));
        }

        [HttpPost]
        public ActionResult OtherLogin(string apisign, string url)
        {
            using (var db = new BLLUser())
            {
                // Logs in with a single sign value through the other Login overload; unlike the
                // form login this action has no try/catch, so exceptions propagate.
                BLLResult<TbUser> result = db.Login(apisign);
                if (string.IsNullOrWhiteSpace(url) || !(Url.IsLocalUrl(url) || url.StartsWith(Paths.Home, StringComparison.OrdinalIgnoreCase)))
                {
                    url = Paths.Home;
                }
                if (result.IsSuccess)
                {
                    return Redirect(url);
                }
                // On failure the warning page is given the login path as its second argument,
                // unlike the form login's warning.
                return RenderWarningPage(result.Message, Paths.Login);
            }
        }

        public ActionResult FindPwd()
        {
            try
            {
                return View(WebTheme("Home/FindPwd"));
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        [HttpPost]
        public ActionResult FindPwd(FormCollection p)
        {
            try
            {
                using (var db = new BLLUser())
                {
                    // Reset is keyed on both username and email; success sends the user back to
                    // the FindPwd page.
                    var result = db.ResetPassword(p["username"], p["email"]);
                    if (result.IsSuccess)
                    {
                        return RenderSuccessPage(result.Message, Paths.FindPwd);
                    }
                    return RenderWarningPage(result.Message);
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        public ActionResult Exit()
        {
            try
            {
                // Logging out only clears the cookie under WebConfig.CookieKey; nothing else is
                // touched before the redirect.
                CookieUtil.Clear(WebConfig.CookieKey);

                return Redirect(Paths.Home);
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        public ActionResult Tag(string par)
        {
            try
            {
                using (var db = new BLLTag())
                {
                    // Without a tag name, all tags are listed on one page by asking for
                    // int.MaxValue items on page 1.
                    if (string.IsNullOrWhiteSpace(par))
                    {
                        return View(WebTheme("Home/Tag"),
                            new M_HomeTag { Global = GlobalModel, TagList = db.SelectTag(null, null, int.MaxValue, 1, OrderMode.Last).ResultModel });
                    }
                    else
                    {
                        // A named tag is treated as a search key, so tag pages reuse Index,
                        // including its tag-based pager and class lookup.
                        return Index(par);
                    }
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        public ActionResult Class(string par)
        {
            try
            {
                using (var db = new BLLClass())
                {
                    BLLResult<TbClass> result = db.GetClass(par);
                    if (result.IsSuccess)
                    {
                        var cl = result.ResultModel;
                        GlobalModel.CurrClassInfo = cl;
                        // A class with a positive points limit needs a logged-in user holding at
                        // least that many points; with a limit of 100, a user with 80 points, or
                        // any anonymous visitor, gets the warning page.
                        if (cl.LimitPoints > 0)
                        {
                            if (!Switch.IsLogin || LoginUser.Points < cl.LimitPoints)
                            {
                                return RenderWarningPage(string.Format("此类别的访问积分底限为 {0} 分，请努力！", cl.LimitPoints));
                            }
                        }

                        using (var bllTag = new BLLTag())
                        {
                            using (var bllMsg = new BLLMessage())
                            {
                                // Topics are paged with the class's own PageSize, not the
                                // site-wide setting used by Index.
                                var topicResult = bllMsg.SelectTopic(cl.Guid, null, true, null, cl.PageSize, PageCurr, OrderMode.Last);

                                // A class may name its own list view; an empty ListViewName falls
                                // back to the default "Home/Class" view.
                                return View(WebTheme(string.IsNullOrWhiteSpace(cl.ListViewName) ? "Home/Class" : cl.ListViewName), new M_HomeClass
                                {
                                    Global = GlobalModel,
                                    ClassInfo = cl,
                                    TagList = bllTag.SelectTag(cl.Guid, true, int.MaxValue, 1, OrderMode.Last).ResultModel,
                                    TopicList = topicResult.ResultModel,
                                    Pager = new PagerUtil().Make(topicResult.ListNumber, PageCurr, cl.PageSize, string.Format("{0}?page={1}", Paths.Class(par), "{0}"))
                                });
                            }
                        }
                    }
                    return RenderWarningPage(result.Message);
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        public ActionResult Topic(string par)
        {
            try
            {
                using (var db = new BLLMessage())
                {
                    // new Guid throws on a null or malformed id, and the catch below turns that
                    // into the error page.
                    BLLResult<TbTopic> msgModel = db.GetTopic(new Guid(par), true);
                    if (msgModel.IsSuccess)
                    {
                        TbTopic msg = msgModel.ResultModel;
                        GlobalModel.CurrClassInfo = new BLLClass().GetClass(msg.ClassGuid).ResultModel;
                        int ps = Cfg.GetInt(SettingConfigValue.ReplyPageSize);
                        if (ps < 1) ps = TempPageSize;
                        // Replies use their own configured page size with the same below-1
                        // fallback, ordered with OrderMode.Old.
                        BLLResult<List<TbReview>> replyList = db.SelectReview(msg.Guid, null, true, null, ps, PageCurr, OrderMode.Old);
                        BLLResult<List<TbBuyRecord>> listBuyRecord = db.SelectBuyRecord(new Guid(par));
                        // NeedBuy is set when either price is positive, and HaveBuy only when the
                        // user is logged in and a buy record matches both this topic and the user.
                        // Previous and next are the nearest verified topics by PostTime across
                        // every class, not just this one.
                        return View(WebTheme(string.IsNullOrWhiteSpace(msg.TbClass.InfoViewName) ? "Home/Topic" : msg.TbClass.InfoViewName), new M_HomeTopic
                        {
                            Global = GlobalModel,
                            TopicInfo = msg,
                            NeedBuy = msg.GoldsPrice > 0 || msg.PointsPrice > 0,
                            HaveBuy = Switch.IsLogin && listBuyRecord.ResultModel.Where(w => w.TopicGuid == msg.Guid && w.UserGuid == LoginUser.Guid).Count() > 0,
                            BuyRecordList = listBuyRecord.ResultModel,
                            ReviewList = replyList.ResultModel,
                            Pager = new PagerUtil().Make(replyList.ListNumber, PageCurr, ps, string.Format("{0}?page={1}", Paths.Topic(msg.Guid), "{0}")),
                            PreviousInfo = DB.TbTopic.Where(w => w.PostTime < msg.PostTime && w.IsVerify).OrderByDescending(w => w.PostTime).FirstOrDefault(),
                            NextInfo = DB.TbTopic.Where(w => w.PostTime > msg.PostTime && w.IsVerify).OrderBy(w => w.PostTime).FirstOrDefault(),
                            ClassNewList = db.SelectTopic(msg.ClassGuid, null, true, null, 10, 1, OrderMode.New).ResultModel,
                            GlobalNewList = db.SelectTopic(null, null, true, null, 10, 1, OrderMode.New).ResultModel
                        });
                    }
                    return RenderWarningPage(msgModel.Message);
                }
            }
            catch (Exception ex)
            {
                return RenderErrorPage(ex);
            }
        }

        public ActionResult Message(string par)
        {
            // Sends a permanent redirect to the topic path by hand and returns null, so no view is
            // rendered.
            Response.Status = "301 Moved Permanently";
            Response.AddHeader("Location", Paths.Topic(par));
            return null;
        }

        public ActionResult Page(string par)
        {
            // Only pages marked as shown are found; SingleOrDefault throws if several shown pages
            // share the same Local value, and there is no try/catch here.
            var po = DB.TbPage.SingleOrDefault(w => w.IsShow && w.Local == par);
            if (po == null)
            {
                return RenderWarningPage("页面未找到");
            }
            GlobalModel.CurrPageInfo = po;
            return View(WebTheme("Home/Page"), new M_HomePage { Global = GlobalModel, PageInfo = po });
        }

        public void ValidateCode()
        {
            // The image bytes are written straight to the response with a PNG content type; the
            // action returns void, so nothing else is rendered.
            Response.ContentType = "image/png";

            var img = new ValidateCodeUtil
            {
                Width = 160,
                Height = 50,
                BackgroundColor = System.Drawing.Color.White,
                Length = 8,
                FontSize = 16F,
                CutWidth = 18
            }.CreateImage(System.Drawing.Imaging.ImageFormat.Png);

            Response.BinaryWrite(img);
        }

        public JsonResult EditorUpload()
        {
            // Replies use the JSON shape error 0 with a url, or error 1 with a message, for both
            // the login check and upload failures.
            if (!Switch.IsLogin)
            {
                return Json(new { error = 1, message = "用户未登录" });
            }
            // Uploads go into one folder per year and month under Content/Uploads, created on
            // first use.
            string dest = VirtualPathUtility.AppendTrailingSlash(Request.ApplicationPath) + "Content/Uploads/" + DateTime.Now.ToString("yyyyMM");
            if (!System.IO.Directory.Exists(Server.MapPath(dest)))
            {
                System.IO.Directory.CreateDirectory(Server.MapPath(dest));
            }

            // The file is read from the "imgFile" form field and accepted only with one of the
            // listed extensions and within the MinLen and MaxLen limits that UploadUtil enforces.
            UploadUtilResult re = new UploadUtil
            {
                Exts = new[] { ".PNG", ".BMP", ".JPG", ".GIF", ".ZIP", ".RAR", ".TXT", ".DOC", ".DOCX", ".7Z" },
                MinLen = 1,
                MaxLen = 512000,
                SaveServerPath = dest
            }.UploadHttpPostedFile(Request.Files["imgFile"], true);

            if (re.IsSuccess)
            {
                return Json(new { error = 0, url = re.ServerFilePath });
            }
            return Json(new { error = 1, message = re.Message });
        }
    }
}
