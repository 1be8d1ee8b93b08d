/*
 * Drives the public pages and the remote posting API end to end over HTTP. Each test builds its
 * own data through the Site helpers (an admin session, classes, topics, members) with Site.Unique
 * names, then sends requests through Browser instances, each holding its own login session. The
 * checks cover response bodies, status codes, redirect locations and Set-Cookie headers. Some
 * tests also read or change the database directly with Site.Scalar and Site.Execute. The
 * user-table and mail-settings tests change shared state and put it back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace CaldaBex.Tests
{
    /// <summary>The public pages (HomeController) and the remote posting API (EtApiController).</summary>
    public class PublicTests
    {
        /// <summary>
        /// Topic body that the topic page test expects on a topic created without explicit content;
        /// the data-post test sends it wrapped in a paragraph.
        /// </summary>
        const string Content = "这是一段足够长的主题内容，用来满足内容长度的要求。";

        static Dictionary<string, string> RegForm(string name, string email = null, string pwd = "pass1234", string chk = "pass1234") => new Dictionary<string, string>
        {
            ["username"] = name, ["email"] = email ?? name + "@example.com", ["nickname"] = name, ["password"] = pwd, ["chkpassword"] = chk
        };

        [Fact]
        public async Task IndexListsVerifiedTopicsAndSearchCountsTheKeyAsTag()
        {
            var admin = await Site.Admin();
            var cls = await Site.NewClass(admin, Site.Unique("c"));
            var key = Site.Unique("kw");
            await Site.NewTopic(admin, cls, "第一篇包含关键词的主题标题 " + key);
            await Site.NewTopic(admin, cls, "第二篇包含关键词的主题标题 " + key);
            var other = "另一篇不含那个词的主题标题 " + Site.Unique("t");
            await Site.NewTopic(admin, cls, other);

            var visitor = new Browser();
            Assert.Contains(other, (await visitor.Get("/")).Body);
            // The search result is narrowed with Site.Main before the checks, so the
            // DoesNotContain below applies to that part only.
            var found = Site.Main((await visitor.Get("/home/index?key=" + key)).Body);
            Assert.Contains("第一篇包含关键词的主题标题 " + key, found);
            Assert.Contains("第二篇包含关键词的主题标题 " + key, found);
            Assert.DoesNotContain(other, found);
            // Exactly the two topics carrying the key match, so the page reports a total of 2.
            Assert.Contains("共 2 条", found);
            // Searching also records the key in TbTag, and its PostCount equals the number of
            // matching topics, 2 here.
            Assert.Equal(2L, Site.Scalar($"SELECT PostCount FROM TbTag WHERE Name = '{key}'"));
        }

        [Fact]
        public async Task TagListAndTopicsOfATag()
        {
            var admin = await Site.Admin();
            var key = Site.Unique("tag");
            var title = "标签页面里应当出现的主题标题 " + key;
            await Site.NewTopic(admin, await Site.NewClass(admin, Site.Unique("c")), title);
            var visitor = new Browser();
            // This search is what creates the tag; without it the tag list below would not contain
            // the key.
            await visitor.Get("/home/index?key=" + key);

            // The tag list shows each tag as link text followed by its topic count, 1 for the
            // single topic here.
            Assert.Contains(">" + key + "</a> (1)", (await visitor.Get("/home/tag")).Body);
            Assert.Contains(title, (await visitor.Get("/home/tag/" + key)).Body);
        }

        [Fact]
        public async Task RegisterLogsInAndRefusesTakenNameBadEmailAndDifferentPasswords()
        {
            var name = Site.Unique("reg");
            var b = new Browser();
            // Registering in browser b also logs it in, which the greeting on the home page below
            // confirms.
            var reg = await b.Post("/home/reg", RegForm(name));
            Assert.Contains("恭喜，用户 " + name + " 注册成功", reg.Body);
            Assert.Contains("USERNAME=" + name, reg.SetCookie);
            // The cookie carries the user name but never the plain password.
            Assert.DoesNotContain("pass1234", reg.SetCookie);
            Assert.Contains("欢迎您，" + name, Site.Text((await b.Get("/")).Body));

            // A fresh, logged-out browser is used for the three refusal cases.
            var v = new Browser();
            // Same user name with a different email must be refused as already taken.
            Assert.Contains("用户名已存在", (await v.Post("/home/reg", RegForm(name, Site.Unique("x") + "@example.com"))).Body);
            Assert.Contains("您输入的不是正确的邮箱地址", (await v.Post("/home/reg", RegForm(Site.Unique("reg"), "not-an-email"))).Body);
            Assert.Contains("两次密码输入不匹配", (await v.Post("/home/reg", RegForm(Site.Unique("reg"), null, "pass1234", "pass4321"))).Body);
        }

        [Fact]
        public async Task LoginGoesToUrlAndRefusesWrongPassword()
        {
            var name = Site.Unique("log");
            await Site.Member(name);
            var b = new Browser();
            var wrong = await b.Post("/home/login", new Dictionary<string, string> { ["username"] = name, ["password"] = "wrong" });
            Assert.Contains("密码错误", wrong.Body);

            // A return url inside the site is followed as the redirect target.
            var ok = await b.Post("/home/login", new Dictionary<string, string> { ["username"] = name, ["password"] = "pass1234", ["url"] = Site.Url + "/user/home" });
            Assert.Equal(Site.Url + "/user/home", ok.Location);
            Assert.Contains("USERNAME=" + name, ok.SetCookie);
            Assert.DoesNotContain("pass1234", ok.SetCookie);
            // A url outside the site is ignored and the redirect falls back to the site root.
            var outside = await b.Post("/home/login", new Dictionary<string, string> { ["username"] = name, ["password"] = "pass1234", ["url"] = "http://example.org/" });
            Assert.Equal(Site.Url + "/", outside.Location);
            Assert.Contains("欢迎您，" + name, Site.Text((await b.Get("/")).Body));
        }

        [Fact]
        public async Task FirstLoginOnEmptyUserTableCreatesAdminAdmin888()
        {
            // Site.Installed holds the installation result and must report success before the user
            // table is touched.
            Assert.Contains("成功安装了系统", Site.Installed);
            // Foreign keys are switched off so TbUser can be emptied; the rows are first copied
            // into KeptUsers for the finally block.
            Site.Execute("PRAGMA foreign_keys = OFF; CREATE TABLE KeptUsers AS SELECT * FROM TbUser; DELETE FROM TbUser;");
            try
            {
                var b = new Browser();
                // With no users at all, logging in as Admin/admin888 succeeds with a 302 and
                // creates that account.
                var r = await b.Post("/home/login", new Dictionary<string, string> { ["username"] = "Admin", ["password"] = "admin888" });
                Assert.Equal(HttpStatusCode.Found, r.Status);
                Assert.Equal(1L, Site.Scalar("SELECT IsAdmin FROM TbUser WHERE Username = 'Admin'"));
                Assert.Contains("欢迎您，Administrator", Site.Text((await b.Get("/home/reg")).Body));
            }
            finally
            {
                // Restores the saved users and drops the copy even when an assertion above fails.
                Site.Execute("PRAGMA foreign_keys = OFF; DELETE FROM TbUser; INSERT INTO TbUser SELECT * FROM KeptUsers; DROP TABLE KeptUsers;");
            }
        }

        [Fact]
        public async Task OtherLoginRemembersAnUnknownSignAndBindsItOnRegisterAndLogin()
        {
            var sign = Site.Unique("SIGN");
            var b = new Browser();
            // An unknown sign is refused, but browser b keeps it in its session and registration
            // in the same browser stores it as the new user's ApiSig.
            Assert.Contains("没有找到用户信息", (await b.Post("/home/otherlogin", new Dictionary<string, string> { ["apisign"] = sign })).Body);
            var name = Site.Unique("oth");
            await b.Post("/home/reg", RegForm(name));
            Assert.Equal(sign, Site.Scalar($"SELECT ApiSig FROM TbUser WHERE Username = '{name}'"));

            var c = new Browser();
            // A different browser presenting the same sign is now logged in as that user and sent
            // to the root.
            var r = await c.Post("/home/otherlogin", new Dictionary<string, string> { ["apisign"] = sign });
            Assert.Equal(Site.Url + "/", r.Location);
            Assert.Contains("欢迎您，" + name, Site.Text((await c.Get("/")).Body));
            // As with normal login, a url outside the site is replaced by the root.
            r = await c.Post("/home/otherlogin", new Dictionary<string, string> { ["apisign"] = sign, ["url"] = "http://example.org/" });
            Assert.Equal(Site.Url + "/", r.Location);

            var sign2 = Site.Unique("SIGN");
            var name2 = Site.Unique("oth");
            await Site.Member(name2);
            var d = new Browser();
            // The remembered sign is also bound by an ordinary login in the same browser, not only
            // by registration.
            await d.Post("/home/otherlogin", new Dictionary<string, string> { ["apisign"] = sign2 });
            await d.Post("/home/login", new Dictionary<string, string> { ["username"] = name2, ["password"] = "pass1234" });
            Assert.Equal(sign2, Site.Scalar($"SELECT ApiSig FROM TbUser WHERE Username = '{name2}'"));
        }

        [Fact]
        public async Task FindPasswordMailsANewPasswordThatLogsIn()
        {
            var admin = await Site.Admin();
            var name = Site.Unique("pwd");
            await Site.Member(name);
            // Points mail at a local SMTP server on the port from CALDABEX_SMTP_PORT; the finally
            // block calls SaveSettings again without these values.
            await Site.SaveSettings(admin, new Dictionary<string, string>
            {
                ["mailServerHost"] = "127.0.0.1", ["mailServerPort"] = Environment.GetEnvironmentVariable("CALDABEX_SMTP_PORT"),
                ["mailServerFrom"] = "noreply@example.com"
            });
            try
            {
                var v = new Browser();
                // An email that does not belong to the user is refused.
                var refused = await v.Post("/home/findpwd", new Dictionary<string, string> { ["username"] = name, ["email"] = "other@example.com" });
                Assert.Contains("没有找到用户名或邮件地址和用户名不匹配", refused.Body);
                var sent = await v.Post("/home/findpwd", new Dictionary<string, string> { ["username"] = name, ["email"] = name + "@example.com" });
                Assert.Contains("您已成功找回了密码", sent.Body);

                // Reads the mails from the "new" folder under CALDABEX_MAIL and takes the one
                // addressed to this user; Single throws if there are none or several.
                var mail = Directory.GetFiles(Path.Combine(Environment.GetEnvironmentVariable("CALDABEX_MAIL"), "new"))
                    .Select(File.ReadAllText).Single(m => m.Contains("To: " + name + "@example.com"));
                // The body starts after the first blank line and is base64 split over lines, so
                // the lines are joined, trimmed and decoded as UTF-8.
                var body = Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(mail.Substring(mail.IndexOf("\n\n") + 2).Split('\n')).Trim()));
                // The new password is the text between the 【 and 】 brackets in the decoded body.
                var password = Regex.Match(body, "【(.+?)】").Groups[1].Value;
                var login = await v.Post("/home/login", new Dictionary<string, string> { ["username"] = name, ["password"] = password });
                Assert.Equal(HttpStatusCode.Found, login.Status);
            }
            finally
            {
                await Site.SaveSettings(admin);
            }
        }

        [Fact]
        public async Task ExitLogsOut()
        {
            var name = Site.Unique("ext");
            var b = await Site.Member(name);
            // Exit redirects to the root, after which the greeting is gone and the login link is
            // back.
            Assert.Equal(Site.Url + "/", (await b.Get("/home/exit")).Location);
            var home = Site.Text((await b.Get("/")).Body);
            Assert.DoesNotContain("欢迎您，" + name, home);
            Assert.Contains("登录", home);
        }

        [Fact]
        public async Task ClassPageListsItsTopicsAndRefusesMembersBelowItsPointsLimit()
        {
            var admin = await Site.Admin();
            var local = Site.Unique("c");
            var title = "只在这个类别里的主题标题 " + local;
            await Site.NewTopic(admin, await Site.NewClass(admin, local), title);
            Assert.Contains(title, (await new Browser().Get("/home/class/" + local)).Body);
            // An unknown class name gives the not-found message instead of an error page.
            Assert.Contains("类别未找到", (await new Browser().Get("/home/class/" + Site.Unique("none"))).Body);

            var limited = Site.Unique("c");
            await Site.NewClass(admin, limited, limitPoints: 50);
            // A visitor sees the 50-point limit message.
            Assert.Contains("访问积分底限为 50 分", (await new Browser().Get("/home/class/" + limited)).Body);
            var name = Site.Unique("pts");
            var member = await Site.Member(name);
            // A new member is still below the limit and gets the same message.
            Assert.Contains("访问积分底限为 50 分", (await member.Get("/home/class/" + limited)).Body);
            // Raising the member to exactly 50 points is enough, so the limit check accepts points
            // equal to it.
            Site.Execute($"UPDATE TbUser SET Points = 50 WHERE Username = '{name}'");
            Assert.Contains("类别" + limited, (await member.Get("/home/class/" + limited)).Body);
            Assert.DoesNotContain("访问积分底限", (await member.Get("/home/class/" + limited)).Body);
        }

        [Fact]
        public async Task TopicPageShowsReviewsAndHidesPricedContentUntilBought()
        {
            var admin = await Site.Admin();
            var cls = await Site.NewClass(admin, Site.Unique("c"));
            var free = await Site.NewTopic(admin, cls, "一篇免费阅读的主题文章标题 " + Site.Unique("t"));
            var reviewer = Site.Unique("rev");
            await Site.Member(reviewer);
            // Inserts an already verified review (IsVerify 1) directly, taking the reviewer's Guid
            // from TbUser.
            Site.Execute($"INSERT INTO TbReview (Guid, TopicGuid, UserGuid, Content, PostTime, PostIP, IsVerify) SELECT '{Guid.NewGuid()}', '{free}', Guid, '这是一条已经审核的评论内容', '2020-01-01 00:00:00', '127.0.0.1', 1 FROM TbUser WHERE Username = '{reviewer}'");
            var page = Site.Text((await new Browser().Get("/home/topic/" + free)).Body);
            Assert.Contains(Content, page);
            Assert.Contains("这是一条已经审核的评论内容", page);

            // This topic costs 5 points, and the buyer below is given exactly 5, enough to buy it.
            var paid = await Site.NewTopic(admin, cls, "一篇需要积分购买的主题标题 " + Site.Unique("t"), "只有购买之后才能读到的这段付费正文内容。", pointsPrice: 5);
            var buyer = Site.Unique("buy");
            var b = await Site.Member(buyer);
            Site.Execute($"UPDATE TbUser SET Points = 5 WHERE Username = '{buyer}'");
            var before = await b.Get("/home/topic/" + paid);
            Assert.DoesNotContain("只有购买之后才能读到", before.Body);
            // Before buying, the body is hidden and the page carries a form with the topic guid as
            // a hidden field.
            Assert.Contains("name=\"guid\" value=\"" + paid + "\"", before.Body);
            Assert.Contains("成功购买了付费信息", (await b.Post("/user/topicbuy/" + paid, new Dictionary<string, string> { ["guid"] = paid })).Body);
            var after = Site.Text((await b.Get("/home/topic/" + paid)).Body);
            Assert.Contains("只有购买之后才能读到", after);
            // After buying, the paid text appears and the buyer's name is shown on the page.
            Assert.Contains(buyer, after);

            // Clearing IsVerify hides even a free topic, which then reports not found.
            Site.Execute($"UPDATE TbTopic SET IsVerify = 0 WHERE Guid = '{free}'");
            Assert.Contains("信息未找到", (await new Browser().Get("/home/topic/" + free)).Body);
        }

        [Fact]
        public async Task MessageMovesPermanentlyToTheTopic()
        {
            var guid = Guid.NewGuid().ToString();
            // The guid need not exist; the message route answers 301 to the topic URL with the
            // same guid.
            var r = await new Browser().Get("/home/message/" + guid);
            Assert.Equal(HttpStatusCode.MovedPermanently, r.Status);
            Assert.Equal(Site.Url + "/home/topic/" + guid, r.Location);
        }

        [Fact]
        public async Task CustomPageIsShownAndAnUnknownOneWarns()
        {
            var admin = await Site.Admin();
            var local = Site.Unique("p");
            // Posting with the empty Guid creates a new page, which is then found by its local
            // name.
            await admin.Post("/admin/pagepost", new Dictionary<string, string>
            {
                ["PageInfo.Guid"] = Guid.Empty.ToString(), ["PageInfo.Local"] = local, ["PageInfo.Title"] = "关于本站" + local,
                ["PageInfo.Content"] = "<p>单页正文</p>", ["PageInfo.Sorting"] = "1", ["PageInfo.IsShow"] = "true"
            });
            var page = Site.Text((await new Browser().Get("/home/page/" + local)).Body);
            Assert.Contains("单页正文", page);
            Assert.Contains("页面未找到", (await new Browser().Get("/home/page/" + Site.Unique("none"))).Body);
        }

        [Fact]
        public async Task ValidateCodeIsAPng()
        {
            var png = await new Browser().Bytes("/home/validatecode");
            // The first four bytes must be the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
        }

        [Fact]
        public async Task EditorUploadSavesAMembersFileAndRefusesVisitorsAndOtherTypes()
        {
            var file = Encoding.ASCII.GetBytes("a small text file for the upload test");
            // Builds a multipart form with the file under the imgFile field; only the file name,
            // and so its extension, differs between cases.
            MultipartFormDataContent Form(string name)
            {
                var f = new MultipartFormDataContent();
                f.Add(new ByteArrayContent(file), "imgFile", name);
                return f;
            }
            // Visitors are refused before the file type is looked at.
            Assert.Contains("用户未登录", (await new Browser().Send("/home/editorupload", Form("a.txt"))).Body);

            var member = await Site.Member(Site.Unique("up"));
            Assert.Contains("不允许上传此类型的文件", (await member.Send("/home/editorupload", Form("a.exe"))).Body);
            var ok = await member.Send("/home/editorupload", Form("a.txt"));
            // Takes the url field from the JSON reply.
            var url = Regex.Match(ok.Body, "\"url\":\"([^\"]+)\"").Groups[1].Value;
            // Uploads go into a folder named by the current year and month, e.g. 202401 for
            // January 2024.
            Assert.StartsWith("/Content/Uploads/" + DateTime.Now.ToString("yyyyMM") + "/", url);
            // The saved file is served back byte for byte.
            Assert.Equal(file, await new Browser().Bytes(url));
        }

        [Fact]
        public async Task CheckAnswersWhetherATopicExists()
        {
            var admin = await Site.Admin();
            var title = "远程接口检查的主题标题内容 " + Site.Unique("t");
            await Site.NewTopic(admin, await Site.NewClass(admin, Site.Unique("c")), title);
            var v = new Browser();
            // The title holds spaces and Chinese text, so it is escaped for the query string.
            Assert.Equal("[yes]", (await v.Get("/etapi/check?topic=" + Uri.EscapeDataString(title))).Body);
            Assert.Equal("[no]", (await v.Get("/etapi/check?topic=" + Site.Unique("none"))).Body);
            // With no topic parameter the reply starts with [err].
            Assert.StartsWith("[err]", (await v.Get("/etapi/check")).Body);
        }

        [Fact]
        public async Task DataPostPublishesARemoteTopicAndRefusesWrongPasswordAndUnknownClass()
        {
            var admin = await Site.Admin();
            var local = Site.Unique("c");
            await Site.NewClass(admin, local);
            var name = Site.Unique("api");
            await Site.Member(name);
            var title = "远程发布接口发表的主题标题 " + Site.Unique("t");
            Dictionary<string, string> Form(string pwd, string cls) => new Dictionary<string, string>
            {
                ["topic"] = title, ["content"] = "<p>" + Content + "</p>", ["username"] = name, ["password"] = pwd, ["classGuid"] = cls
            };
            var v = new Browser();
            // With a valid class but a wrong password, the password error is returned.
            Assert.Equal("[err]用户密码错误[/err]", (await v.Post("/etapi/datapost", Form("wrong", local))).Body);
            // With a correct password but an unknown class name in classGuid, the class error is
            // returned.
            Assert.Equal("[err]类别未找到[/err]", (await v.Post("/etapi/datapost", Form("pass1234", Site.Unique("none")))).Body);
            // Success answers 1[ok], and the new topic then shows on the home page.
            Assert.Equal("1[ok]", (await v.Post("/etapi/datapost", Form("pass1234", local))).Body);
            Assert.Contains(title, (await v.Get("/")).Body);
        }
    }
}
