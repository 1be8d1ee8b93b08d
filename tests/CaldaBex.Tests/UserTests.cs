/*
 * Tests the member centre through real HTTP requests, each test making its own admin, classes,
 * members and topics with Site helpers. Site.Unique names keep tests apart in the one shared
 * database. Results are checked twice: in the page text, with the layout cut away by Site.Main,
 * and in the rows that Site.Scalar reads. Steps that need a captcha can only be tested where they
 * are refused. So reviews are written straight into the database, and topics are posted through
 * the remote API, which has no captcha.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace CaldaBex.Tests
{
    /// <summary>The member centre (UserController, theme Default/User).</summary>
    public class UserTests
    {
        /// <summary>
        /// Pairs up alternating arguments as key and value, e.g. Form("a", "1", "b", "2") gives {a:
        /// "1", b: "2"}; a repeated key keeps its last value, and an odd count throws at kv[i + 1].
        /// </summary>
        static Dictionary<string, string> Form(params string[] kv)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i < kv.Length; i += 2) d[kv[i]] = kv[i + 1];
            return d;
        }

        [Fact]
        public async Task MemberPagesRedirectToLoginWhenNotLoggedIn()
        {
            Assert.Contains("成功安装了系统", Site.Installed);
            var b = new Browser();
            // Each member page, the remindread link with a random Guid included, sends a visitor
            // with no cookies to the login page; Location is compared as an absolute URL.
            foreach (var path in new[] { "/user/home", "/user/password", "/user/fav", "/user/remind", "/user/remindread?guid=" + Guid.NewGuid(),
                "/user/topiclist", "/user/topicpost" })
            {
                var r = await b.Get(path);
                Assert.Equal(HttpStatusCode.Found, r.Status);
                Assert.Equal(Site.Url + "/home/login", r.Location);
            }
            // A POST to topicbuy is turned away the same way as the GET pages.
            var buy = await b.Post("/user/topicbuy", Form("guid", Guid.NewGuid().ToString()));
            Assert.Equal(Site.Url + "/home/login", buy.Location);
        }

        [Fact]
        public async Task ProfileChangeShowsOnHomeAndAvatarIsSavedShownAndChecked()
        {
            var name = Site.Unique("ua");
            var m = await Site.Member(name);
            var home = await m.Get("/user/home");
            Assert.Contains("用户名：" + name, Site.Main(home.Body));
            // The member home links to the other member pages with absolute URLs built on
            // Site.Url.
            foreach (var link in new[] { "/user/password", "/user/fav", "/user/remind", "/user/topiclist", "/user/topicpost" })
                Assert.Contains("href=\"" + Site.Url + link + "\"", home.Body);

            // Builds the profile form as multipart; the face part holds size zero bytes under
            // fileName, and a null fileName sends no file part at all.
            MultipartFormDataContent Profile(string nick, string fileName, int size)
            {
                var f = new MultipartFormDataContent();
                foreach (var kv in Form("nickname", nick, "idcard", "110101199001011234", "mobile", "13800001111", "realname", "王小明"))
                    f.Add(new StringContent(kv.Value), kv.Key);
                if (fileName != null) f.Add(new ByteArrayContent(new byte[size]), "face", fileName);
                return f;
            }

            // The type check goes by the file name, so face.txt is refused; face.png at 100 bytes
            // fails the 1024 to 102400 range named in the message, while 2048 bytes passes.
            var wrongType = await m.Send("/user/home", Profile("新" + name, "face.txt", 2048));
            Assert.Contains("不允许上传此类型的文件", wrongType.Body);
            var tooSmall = await m.Send("/user/home", Profile("新" + name, "face.png", 100));
            Assert.Contains("文件大小必须在 1024 至 102400 字节之间", tooSmall.Body);
            // The admin's nickname, set by the install in Site, is taken; after the three refused
            // posts the nickname is still the username that registration gave it.
            var taken = await m.Send("/user/home", Profile("站长", null, 0));
            Assert.Contains("您输入的昵称已经被占用", taken.Body);
            Assert.Equal(name, Site.Scalar($"SELECT Nickname FROM TbUser WHERE Username = '{name}'"));

            var ok = await m.Send("/user/home", Profile("新" + name, "face.png", 2048));
            Assert.Contains($"用户 {name} 的资料已修改", ok.Body);
            home = await m.Get("/user/home");
            var main = Site.Main(home.Body);
            Assert.Contains("昵称：新" + name, main);
            Assert.Contains("value=\"13800001111\"", home.Body);
            Assert.Contains("value=\"王小明\"", home.Body);
            // The avatar is stored under the member's Guid with the extension of the uploaded
            // name; downloading all 2048 bytes shows the upload was saved whole.
            var guid = (string)Site.Scalar($"SELECT Guid FROM TbUser WHERE Username = '{name}'");
            var face = $"/Content/Faces/{guid}.png";
            Assert.Contains($"<img src=\"{face}\"", home.Body);
            Assert.Equal(2048, (await m.Bytes(face)).Length);
        }

        [Fact]
        public async Task PasswordChangeThenLoginWithNewOneAndWrongOldRefused()
        {
            var name = Site.Unique("ub");
            var m = await Site.Member(name);
            var form = await m.Get("/user/password");
            foreach (var field in new[] { "oldpwd", "newpwd", "chkpwd" })
                Assert.Contains($"name=\"{field}\"", form.Body);

            // The wrong old password and the mismatched confirmation are refused before the valid
            // change goes through.
            var wrongOld = await m.Post("/user/password", Form("oldpwd", "nope1234", "newpwd", "newpass99", "chkpwd", "newpass99"));
            Assert.Contains("输入的旧密码不正确", wrongOld.Body);
            var mismatch = await m.Post("/user/password", Form("oldpwd", "pass1234", "newpwd", "newpass99", "chkpwd", "other999"));
            Assert.Contains("两次密码输入不匹配", mismatch.Body);
            var ok = await m.Post("/user/password", Form("oldpwd", "pass1234", "newpwd", "newpass99", "chkpwd", "newpass99"));
            Assert.Contains($"用户 {name} 的密码已成功修改", ok.Body);

            // A fresh browser, with none of the member's cookies, proves the old password no
            // longer logs in and the new one does, with a 302.
            var b = new Browser();
            Assert.Contains("密码错误", (await b.Post("/home/login", Form("username", name, "password", "pass1234"))).Body);
            Assert.Equal(HttpStatusCode.Found, (await b.Post("/home/login", Form("username", name, "password", "newpass99"))).Status);
            Assert.Contains("用户名：" + name, Site.Main((await b.Get("/user/home")).Body));
        }

        [Fact]
        public async Task FavouriteAddedListedRemovedAndAddingTwiceRefused()
        {
            var admin = await Site.Admin();
            var cls = await Site.NewClass(admin, Site.Unique("uc"));
            var title = Site.Unique("U3收藏主题") + "的标题文字";
            var topic = await Site.NewTopic(admin, cls, title);
            var m = await Site.Member(Site.Unique("ud"));

            // Adding a favourite through ?guid= redirects to the list, and adding the same topic
            // again is refused.
            var add = await m.Get("/user/fav?guid=" + topic);
            Assert.Equal(Site.Url + "/user/fav", add.Location);
            Assert.Contains("此篇信息已收藏过了", (await m.Get("/user/fav?guid=" + topic)).Body);
            var list = await m.Get("/user/fav");
            Assert.Contains(title, Site.Main(list.Body));
            Assert.Contains($"href=\"{Site.Url}/user/fav?delguid={topic}\"", list.Body);

            // After removal the title leaves the list, and removing it a second time reports that
            // the favourite does not exist.
            Assert.Contains("删除收藏成功", (await m.Get("/user/fav?delguid=" + topic)).Body);
            Assert.DoesNotContain(title, Site.Main((await m.Get("/user/fav")).Body));
            Assert.Contains("收藏不存在", (await m.Get("/user/fav?delguid=" + topic)).Body);
        }

        [Fact]
        public async Task RemindFromMentionListedMarkedReadAndDeleted()
        {
            var admin = await Site.Admin();
            var cls = await Site.NewClass(admin, Site.Unique("uc"));
            var name = Site.Unique("ue");
            var m = await Site.Member(name);
            var title = Site.Unique("U4提醒主题") + "的标题文字";
            // The @name in the topic content is what creates the remind for this member.
            var topic = await Site.NewTopic(admin, cls, title, $"这篇主题提到了会员 @{name} ，请他来看一看这里的内容。");

            var page = await m.Get("/user/remind");
            Assert.Contains("[新]", Site.Main(page.Body));
            Assert.Contains($"在他的主题“{title}”里提到了你", Site.Main(page.Body));
            // Group 1 captures the whole remindread href so it can be followed; group 2 captures
            // the remind's Guid for the database checks.
            var read = Regex.Match(page.Body, "href=\"([^\"]*/user/remindread\\?guid=([0-9a-f-]+))\"");
            Assert.True(read.Success);
            var remind = read.Groups[2].Value;

            // Following the remind redirects to the topic page and marks the remind as no longer
            // new (IsNew 0).
            var go = await m.Get(read.Groups[1].Value);
            Assert.Equal(HttpStatusCode.Found, go.Status);
            Assert.Equal(Site.Url + "/home/topic/" + topic, go.Location);
            Assert.Equal(0L, Site.Scalar($"SELECT IsNew FROM TbRemind WHERE Guid = '{remind}'"));
            page = await m.Get("/user/remind");
            Assert.Contains("[已读]", Site.Main(page.Body));
            Assert.Contains($"href=\"{Site.Url}/user/remind?delGuid={remind}\"", page.Body);

            // Another member cannot delete the remind, and its row stays; only its owner's request
            // removes it.
            var other = await Site.Member(Site.Unique("uo"));
            Assert.Contains("没有找到提醒", (await other.Get("/user/remind?delGuid=" + remind)).Body);
            Assert.Equal(1L, Site.Scalar($"SELECT COUNT(*) FROM TbRemind WHERE Guid = '{remind}'"));
            Assert.Contains("已将删除提醒记录", (await m.Get("/user/remind?delGuid=" + remind)).Body);
            Assert.DoesNotContain(title, Site.Main((await m.Get("/user/remind")).Body));
            Assert.Equal(0L, Site.Scalar($"SELECT COUNT(*) FROM TbRemind WHERE Guid = '{remind}'"));
        }

        [Fact]
        public async Task MyTopicsListedAndDeletingOneTakesItsReviewsBuysAndFavourites()
        {
            var admin = await Site.Admin();
            var local = Site.Unique("uc");
            await Site.NewClass(admin, local);
            var author = Site.Unique("uf");
            var a = await Site.Member(author);
            var title = Site.Unique("U5我的主题") + "的标题文字";
            // MemberTopic posts with the default password pass1234, so the author must be
            // registered with that password.
            var topic = await Site.MemberTopic(author, local, title);

            var list = await a.Get("/user/topiclist");
            Assert.Contains(title, Site.Main(list.Body));
            Assert.Contains($"href=\"{Site.Url}/user/topicpost/{topic}\"", list.Body);
            Assert.Contains($"href=\"{Site.Url}/user/topiclist?delguid={topic}\"", list.Body);

            // another member favours and buys it and has a review on it (reviews need the captcha, so that row is written directly)
            var other = Site.Unique("ug");
            var o = await Site.Member(other);
            Assert.Equal(HttpStatusCode.Found, (await o.Get("/user/fav?guid=" + topic)).Status);
            // A price of 1 point with a balance of exactly 1 point lets the purchase succeed.
            Site.Execute($"UPDATE TbTopic SET PointsPrice = 1 WHERE Guid = '{topic}'; UPDATE TbUser SET Points = 1 WHERE Username = '{other}'");
            Assert.Contains("成功购买了付费信息", (await o.Post("/user/topicbuy", Form("guid", topic))).Body);
            var otherGuid = (string)Site.Scalar($"SELECT Guid FROM TbUser WHERE Username = '{other}'");
            Site.Execute("INSERT INTO TbReview (Guid, TopicGuid, UserGuid, Content, PostTime, PostIP, IsVerify) VALUES " +
                $"('{Guid.NewGuid()}', '{topic}', '{otherGuid}', '一条足够长的评论内容', '2024-01-01 00:00:00', '127.0.0.1', 1)");

            // A member who is not the author is refused, and the topic row is still there.
            Assert.Contains("没有找到要删除的数据", (await o.Get("/user/topiclist?delguid=" + topic)).Body);
            Assert.Equal(1L, Site.Scalar($"SELECT COUNT(*) FROM TbTopic WHERE Guid = '{topic}'"));

            Assert.Contains("信息已成功删除", (await a.Get("/user/topiclist?delguid=" + topic)).Body);
            Assert.DoesNotContain(title, Site.Main((await a.Get("/user/topiclist")).Body));
            // Each entry names a table and its column, so the query reads, for example, SELECT
            // COUNT(*) FROM TbFav WHERE TopicGuid = '<topic>'.
            foreach (var table in new[] { "TbTopic WHERE Guid", "TbReview WHERE TopicGuid", "TbBuyRecord WHERE TopicGuid", "TbFav WHERE TopicGuid" })
                Assert.Equal(0L, Site.Scalar($"SELECT COUNT(*) FROM {table} = '{topic}'"));
        }

        [Fact]
        public async Task TopicPostFormAndEditRefusedBeforePostEnableTimeWithWrongCaptchaOrForOthers()
        {
            var admin = await Site.Admin();
            var local = Site.Unique("uc");
            var cls = await Site.NewClass(admin, local);
            var closed = await Site.NewClass(admin, Site.Unique("uc"));
            // A class closed to member posting must not appear among the form's class options.
            Site.Execute($"UPDATE TbClass SET IsUserPost = 0 WHERE Guid = '{closed}'");

            // With canPostNow false, PostEnableTime stays in the future, so both opening the form
            // and posting to it are refused.
            var late = await Site.Member(Site.Unique("uh"), canPostNow: false);
            Assert.Contains("后才可撰写信息", (await late.Get("/user/topicpost")).Body);
            Assert.Contains("后才可发表主题", (await late.Post("/user/topicpost", Form("TopicInfo.Guid", Guid.Empty.ToString(), "vc", "x"))).Body);

            var name = Site.Unique("ui");
            var m = await Site.Member(name);
            var form = await m.Get("/user/topicpost");
            foreach (var field in new[] { "TopicInfo.Guid", "TopicInfo.Topic", "TopicInfo.Content", "TopicInfo.GoldsPrice", "TopicInfo.PointsPrice", "vc" })
                Assert.Contains($"name=\"{field}\"", form.Body);
            Assert.Contains($"<option value=\"{cls}\"", form.Body);
            Assert.DoesNotContain(closed, form.Body);
            Assert.Contains($"src=\"{Site.Url}/home/validatecode\"", form.Body);

            var title = Site.Unique("U6新主题") + "的标题文字";
            // The captcha image is fetched first so that the session holds a code; a wrong vc is
            // then refused, and no topic row is written.
            await m.Bytes("/home/validatecode");
            var wrong = await m.Post("/user/topicpost", Form("TopicInfo.Guid", Guid.Empty.ToString(), "TopicInfo.ClassGuid", cls, "TopicInfo.Topic", title,
                "TopicInfo.Content", "<p>一段足够长的主题内容，超过了二十个字的要求。</p>", "TopicInfo.GoldsPrice", "0", "TopicInfo.PointsPrice", "0", "vc", "wrong"));
            Assert.Contains("请输入验证码", wrong.Body);
            Assert.Equal(0L, Site.Scalar($"SELECT COUNT(*) FROM TbTopic WHERE Topic = '{title}'"));

            // edit: the member's own topic shows its values; a wrong captcha changes nothing; another member is refused
            var own = Site.Unique("U6旧主题") + "的标题文字";
            var topic = await Site.MemberTopic(name, local, own);
            // The edit form for the member's own topic is filled with its Guid, title and content.
            var edit = await m.Get("/user/topicpost/" + topic);
            Assert.Contains($"name=\"TopicInfo.Guid\" value=\"{topic}\"", edit.Body);
            Assert.Contains($"value=\"{own}\"", edit.Body);
            Assert.Contains("会员通过远程接口发表的内容", edit.Body);
            await m.Bytes("/home/validatecode");
            // An edit with a wrong captcha leaves the stored title unchanged.
            var wrongEdit = await m.Post("/user/topicpost", Form("TopicInfo.Guid", topic, "TopicInfo.Topic", title,
                "TopicInfo.Content", "<p>改过的内容也足够长，超过了二十个字的要求。</p>", "TopicInfo.GoldsPrice", "0", "TopicInfo.PointsPrice", "0", "vc", "wrong"));
            Assert.Contains("请输入验证码", wrongEdit.Body);
            Assert.Equal(own, Site.Scalar($"SELECT Topic FROM TbTopic WHERE Guid = '{topic}'"));

            var other = await Site.Member(Site.Unique("uj"));
            // Another member opening the same edit form is refused.
            Assert.Contains("此信息不属于您或已超过修改时限", (await other.Get("/user/topicpost/" + topic)).Body);
        }

        [Fact]
        public async Task TopicBuyPaysTheAuthorAndWritesRemindAndRefusesTwiceTooPoorAndFree()
        {
            var admin = await Site.Admin();
            var local = Site.Unique("uc");
            await Site.NewClass(admin, local);
            var author = Site.Unique("uk");
            var a = await Site.Member(author);
            var title = Site.Unique("U7付费主题") + "的标题文字";
            var topic = await Site.MemberTopic(author, local, title);
            var free = await Site.MemberTopic(author, local, Site.Unique("U7免费主题") + "的标题文字");
            // The prices are set directly: 2 golds and 5 points.
            Site.Execute($"UPDATE TbTopic SET GoldsPrice = 2, PointsPrice = 5 WHERE Guid = '{topic}'");

            var buyer = Site.Unique("ul");
            var b = await Site.Member(buyer);
            // 5 points and 1 gold fall short of the price, and the refusal quotes both the price
            // and the balance.
            Site.Execute($"UPDATE TbUser SET Points = 5, Golds = 1 WHERE Username = '{buyer}'");
            var poor = await b.Post("/user/topicbuy", Form("guid", topic));
            Assert.Contains("此信息需要 2.00 金币，5 积分，但您目前只有 1.00 金币，5 积分", poor.Body);

            // With 3 golds the purchase succeeds: the buyer is left with 3 − 2 = 1.00 golds and 5
            // − 5 = 0 points, and the author's home then shows 2.00 golds and 5 points.
            Site.Execute($"UPDATE TbUser SET Golds = 3 WHERE Username = '{buyer}'");
            Assert.Contains("成功购买了付费信息", (await b.Post("/user/topicbuy", Form("guid", topic))).Body);
            var buyerHome = Site.Main((await b.Get("/user/home")).Body);
            Assert.Contains("积分：0", buyerHome);
            Assert.Contains("金币：1.00", buyerHome);
            var authorHome = Site.Main((await a.Get("/user/home")).Body);
            Assert.Contains("积分：5", authorHome);
            Assert.Contains("金币：2.00", authorHome);
            // The buyer's name appears twice in the author's remind because registration made the
            // nickname equal to the username.
            Assert.Contains($"您的信息“{title}”已被 {buyer}（{buyer}）购买了，您收入 2.00 金币，5 积分", Site.Main((await a.Get("/user/remind")).Body));

            // A second purchase and a purchase of a free topic are both refused, so the buyer ends
            // with exactly one purchase record.
            Assert.Contains("您已经购买过此信息，无需再次购买", (await b.Post("/user/topicbuy", Form("guid", topic))).Body);
            Assert.Contains("此信息无需购买", (await b.Post("/user/topicbuy", Form("guid", free))).Body);
            Assert.Equal(1L, Site.Scalar($"SELECT COUNT(*) FROM TbBuyRecord WHERE UserGuid = (SELECT Guid FROM TbUser WHERE Username = '{buyer}')"));
        }

        [Fact]
        public async Task ReviewAndReviewJsonRefusedWithWrongCaptchaOrBeforePostEnableTime()
        {
            var admin = await Site.Admin();
            var cls = await Site.NewClass(admin, Site.Unique("uc"));
            var topic = await Site.NewTopic(admin, cls, Site.Unique("U8评论主题") + "的标题文字");

            var m = await Site.Member(Site.Unique("um"));
            // A captcha is fetched before each wrong vc; the HTML endpoint refuses in the page,
            // while the JSON endpoint returns exactly this failure object.
            await m.Bytes("/home/validatecode");
            var page = await m.Post("/user/reviewpost/" + topic, Form("content", "一条足够长的评论内容，超过十个字", "vc", "wrong"));
            Assert.Contains("请输入验证码", page.Body);
            await m.Bytes("/home/validatecode");
            var json = await m.Post("/user/reviewpostjson", Form("topicGuid", topic, "content", "一条足够长的评论内容，超过十个字", "vc", "wrong"));
            Assert.Equal("{\"Message\":\"请输入验证码\",\"IsSuccess\":false}", json.Body);

            // A member still before PostEnableTime is refused on both endpoints before the captcha
            // is checked; the JSON body is matched only by its end, and no review row exists for
            // the topic.
            var late = await Site.Member(Site.Unique("un"), canPostNow: false);
            Assert.Contains("后才可提交评论", (await late.Post("/user/reviewpost/" + topic, Form("content", "一条足够长的评论内容，超过十个字", "vc", "x"))).Body);
            Assert.Contains("后才可提交评论\",\"IsSuccess\":false}", (await late.Post("/user/reviewpostjson", Form("topicGuid", topic, "content", "x", "vc", "x"))).Body);
            Assert.Equal(0L, Site.Scalar($"SELECT COUNT(*) FROM TbReview WHERE TopicGuid = '{topic}'"));
        }
    }
}
