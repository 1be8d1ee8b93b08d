/*
 * Drives the running site's admin area over HTTP with Browser and Site. Each test posts the same
 * form fields the admin pages submit, then checks both the returned page text and the database
 * rows behind it. Names and titles are made with Site.Unique so tests don't collide. Tests that
 * change shared state (settings, levels, filters, themes, HTML blocks) put it back in finally
 * blocks. SettingForm reads the settings page back so a saved form can be restored exactly, and
 * posting Guid.Empty in a form's Guid field takes the create path instead of edit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace CaldaBex.Tests
{
    /// <summary>The admin area (AdminController, views Content/Admin/*).</summary>
    public class AdminTests
    {
        /// <summary>
        /// Topic body text reused by the posting tests, which either append a filter word to it or
        /// wrap it in &lt;p&gt;.
        /// </summary>
        const string Content = "这是一段足够长的主题内容，用来满足内容长度的要求。";
        /// <summary>
        /// Guid.Empty as text; forms posted with it create a new record instead of editing one.
        /// </summary>
        static readonly string Empty = Guid.Empty.ToString();

        /// <summary>
        /// The Site.Unique suffix lets searches and COUNT checks find only this test's topics, and
        /// the fixed part keeps titles over the 15-character minimum checked in
        /// AdminPostsAndEditsTopic.
        /// </summary>
        static string Title(string what) => what + "的测试主题标题" + Site.Unique("t");

        /// <summary>Posts a multipart form with one file (PNG signature, then zeros).</summary>
        static Task<Page> PostWithFile(Browser admin, string path, IDictionary<string, string> fields, string fileField, string fileName, int size)
        {
            var form = new MultipartFormDataContent();
            foreach (var f in fields) form.Add(new StringContent(f.Value), f.Key);
            var bytes = new byte[size];
            // Only the first eight bytes are set to the PNG signature and the rest stay zero, so
            // size alone sets the upload length the server checks.
            new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }.CopyTo(bytes, 0);
            // fileField is the form input name the action reads, and fileName supplies the
            // extension the server checks.
            form.Add(new ByteArrayContent(bytes), fileField, fileName);
            return admin.Send(path, form);
        }

        /// <summary>The settings form as the admin page fills it (text, password, checked boxes, textareas).</summary>
        static async Task<Dictionary<string, string>> SettingForm(Browser admin)
        {
            var html = (await admin.Get("/admin/setting")).Body;
            var form = new Dictionary<string, string>();
            // Keeps named inputs the way a browser would submit them: file and submit inputs are
            // skipped, and checkboxes count only when checked.
            foreach (Match m in Regex.Matches(html, "<input ([^>]*)>"))
            {
                // Reads one quoted attribute of the current input and HTML-decodes it, returning
                // null when the attribute is absent; that null is how unchecked boxes and nameless
                // inputs are told apart.
                string Attr(string n) { var x = Regex.Match(m.Groups[1].Value, n + "=\"([^\"]*)\""); return x.Success ? WebUtility.HtmlDecode(x.Groups[1].Value) : null; }
                var type = Attr("type");
                if (Attr("name") == null || type == "file" || type == "submit" || (type == "checkbox" && Attr("checked") == null)) continue;
                // An input without a value attribute is sent as an empty string.
                form[Attr("name")] = Attr("value") ?? "";
            }
            // Singleline lets textarea contents span several lines, and the lazy .*? stops at the
            // first closing tag.
            foreach (Match m in Regex.Matches(html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
                form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            return form;
        }

        /// <summary>
        /// The assertion on the success text means a failed save fails the test, including the
        /// restores done in finally blocks.
        /// </summary>
        static async Task SaveSettings(Browser admin, IDictionary<string, string> form) =>
            Assert.Contains("成功保存了系统配置", (await admin.Post("/admin/setting", form)).Body);

        [Fact]
        public async Task AdminLoginAdmitsOnlyAdmins()
        {
            var admin = await Site.Admin();
            var home = await admin.Get("/admin/topiclist");
            Assert.Contains("站长", home.Body);
            Assert.Contains("代码块管理", home.Body);

            // The real admin account with a wrong password is refused on a fresh, logged-out
            // browser.
            Assert.Contains("密码错误", (await new Browser().Post("/admin/login", new Dictionary<string, string> { ["uid"] = Site.AdminUid, ["pwd"] = "wrong1" })).Body);

            var name = Site.Unique("am");
            var member = await Site.Member(name);
            // A logged-in non-admin member who posts its own valid credentials is still redirected
            // to topiclist.
            var login = await member.Post("/admin/login", new Dictionary<string, string> { ["uid"] = name, ["pwd"] = "pass1234" });
            Assert.Equal(Site.Url + "/admin/topiclist", login.Location);
            var loginPage = Site.Url + "/admin/login";
            // Every admin page below still sends both that member and an anonymous browser to the
            // login page, so the redirect above grants nothing.
            foreach (var page in new[] { "topiclist", "class", "tag", "level", "filter", "userlist", "userpost", "setting", "theme", "htmlblock", "topicpost", "executesql", "pagelist", "pagepost" })
            {
                Assert.Equal(loginPage, (await member.Get("/admin/" + page)).Location);
                Assert.Equal(loginPage, (await new Browser().Get("/admin/" + page)).Location);
            }
            // Even with the member's correct password, executesql redirects and the UPDATE never
            // runs, which IsAdmin staying 0 confirms.
            var sql = await member.Post("/admin/executesql", new Dictionary<string, string> { ["pwd"] = "pass1234", ["sql"] = "UPDATE TbUser SET IsAdmin = 1" });
            Assert.Equal(loginPage, sql.Location);
            Assert.Equal(0L, Site.Scalar($"SELECT IsAdmin FROM TbUser WHERE Username = '{name}'"));
        }

        [Fact]
        public async Task ClassAddEditDeleteAndRefusals()
        {
            var admin = await Site.Admin();
            var local = Site.Unique("cls");
            // The name checks below assume the class's display name is "类别" followed by local.
            var guid = await Site.NewClass(admin, local);
            var list = await admin.Get("/admin/class");
            Assert.Contains("类别" + local, list.Body);
            Assert.Contains("/admin/class?delGuid=" + guid, list.Body);
            Assert.Contains($"value=\"{local}\"", (await admin.Get("/admin/class?guid=" + guid)).Body);

            // Builds the class form; IsUserPost is posted false so the edit is visible in the
            // stored row.
            Dictionary<string, string> Form(string g, string name, string loc) => new()
            {
                ["ClassInfo.Guid"] = g, ["ClassInfo.Name"] = name, ["ClassInfo.Local"] = loc, ["ClassInfo.PageSize"] = "10",
                ["ClassInfo.IsShow"] = "true", ["ClassInfo.IsUserPost"] = "false", ["ClassInfo.IsPostReview"] = "true", ["ClassInfo.LimitPoints"] = "0", ["ClassInfo.Sorting"] = "3"
            };
            // A duplicate name with a fresh local, then a fresh name with the existing local, so
            // each uniqueness rule is hit on its own.
            Assert.Contains("类别的名称与现有类别重复", (await admin.Post("/admin/class", Form(Empty, "类别" + local, local + "x"))).Body);
            Assert.Contains("类别的别名与现有类别重复", (await admin.Post("/admin/class", Form(Empty, "另一" + local, local))).Body);

            // An edit may keep its own local; the stored name changes and the unchecked IsUserPost
            // is saved as 0.
            Assert.Contains("类别已成功修改", (await admin.Post("/admin/class", Form(guid, "改名" + local, local))).Body);
            Assert.Equal("改名" + local, Site.Scalar($"SELECT Name FROM TbClass WHERE Guid = '{guid}'"));
            Assert.Equal(0L, Site.Scalar($"SELECT IsUserPost FROM TbClass WHERE Guid = '{guid}'"));

            await Site.NewTopic(admin, guid, Title("类别删除"));
            // A class that still holds a topic is refused, and its row stays.
            Assert.Contains("类别里还有信息", (await admin.Get("/admin/class?delGuid=" + guid)).Body);
            Assert.Equal(1L, Site.Scalar($"SELECT COUNT(*) FROM TbClass WHERE Guid = '{guid}'"));

            // A fresh empty class is deleted, and its row is gone.
            var empty = await Site.NewClass(admin, Site.Unique("cls"));
            Assert.Contains("类别已成功删除", (await admin.Get("/admin/class?delGuid=" + empty)).Body);
            Assert.Equal(0L, Site.Scalar($"SELECT COUNT(*) FROM TbClass WHERE Guid = '{empty}'"));
        }

        [Fact]
        public async Task TagAddEditDeleteFilterRefreshAndSystemTagsOfAClass()
        {
            var admin = await Site.Admin();
            var cls = await Site.NewClass(admin, Site.Unique("tagc"));
            var other = await Site.NewClass(admin, Site.Unique("tagc"));
            var sys = Site.Unique("tagsys");
            var plain = Site.Unique("tagpl");
            // Every tag is posted into cls, so duplicate checks and the isSys filter all run
            // inside one class.
            Task<Page> Post(string g, string name, bool isSys) => admin.Post("/admin/tag", new Dictionary<string, string>
            {
                ["TagInfo.Guid"] = g, ["TagInfo.Name"] = name, ["TagInfo.ClassGuid"] = cls, ["TagInfo.IsSys"] = isSys ? "true" : "false", ["TagInfo.Sorting"] = "0"
            });
            Assert.Contains("标签新增成功", (await Post(Empty, sys, true)).Body);
            Assert.Contains("标签新增成功", (await Post(Empty, plain, false)).Body);
            // The same name as the system tag counts as a duplicate even with IsSys false.
            Assert.Contains("标签重复", (await Post(Empty, sys, false)).Body);

            var sysOnly = await admin.Get($"/admin/tag?classGuid={cls}&isSys=true");
            Assert.Contains(sys, sysOnly.Body);
            Assert.DoesNotContain(plain, sysOnly.Body);
            // The class-and-isSys filter lists only the system tag, and the pager reports one
            // record.
            Assert.Contains("共 1 条", sysOnly.Body);

            var plainGuid = (string)Site.Scalar($"SELECT Guid FROM TbTag WHERE Name = '{plain}'");
            Assert.Contains($"value=\"{plain}\"", (await admin.Get("/admin/tag?guid=" + plainGuid)).Body);
            Assert.Contains("标签修改成功", (await Post(plainGuid, plain + "x", false)).Body);
            // Renaming a tag to another tag's name is refused as a duplicate.
            Assert.Contains("标签重复", (await Post(plainGuid, sys, false)).Body);
            Assert.Contains("标签删除成功", (await admin.Get("/admin/tag?delGuid=" + plainGuid)).Body);
            Assert.Equal(0L, Site.Scalar($"SELECT COUNT(*) FROM TbTag WHERE Guid = '{plainGuid}'"));

            // The tag dictionary is refreshed before the topics below are posted.
            Assert.Contains("成功清除了标签字典", (await admin.Get("/admin/tag?op=refresh")).Body);
            var tagged = await Site.NewTopic(admin, cls, Title("标签" + sys));
            var untagged = await Site.NewTopic(admin, other, Title("标签" + sys));
            // A topic in cls whose title contains the system tag's name is tagged with it, while
            // the same title in another class gets no tags, so a system tag applies only within
            // its class.
            Assert.Equal(sys, Site.Scalar($"SELECT Tags FROM TbTopic WHERE Guid = '{tagged}'"));
            Assert.Equal("", Site.Scalar($"SELECT Tags FROM TbTopic WHERE Guid = '{untagged}'"));
        }

        [Fact]
        public async Task LevelAddEditDeleteAndMemberGetsItByPostingPoints()
        {
            var admin = await Site.Admin();
            var key = Site.Unique("lv");
            // The current settings are captured so finally can restore them after TopicPostPoints
            // is changed.
            var old = await SettingForm(admin);
            try
            {
                Task<Page> Post(string g, string k, string name, int line) => admin.Post("/admin/level", new Dictionary<string, string>
                {
                    ["LevelInfo.Guid"] = g, ["LevelInfo.Key"] = k, ["LevelInfo.Name"] = name, ["LevelInfo.PointsLine"] = line.ToString()
                });
                // Created with a high PointsLine, which the edit below lowers to 7.
                Assert.Contains("等级新增成功", (await Post(Empty, key, "等级" + key, 900007)).Body);
                // Reusing the key with a different name is refused.
                Assert.Contains("等级标识或名称重复", (await Post(Empty, key, "别的" + key, 5)).Body);
                var guid = (string)Site.Scalar($"SELECT Guid FROM TbLevel WHERE Key = '{key}'");
                Assert.Contains("/admin/level?delGuid=" + guid, (await admin.Get("/admin/level")).Body);
                // Key is left null because an edit changes only the name and the points line.
                Assert.Contains("等级修改成功", (await Post(guid, null, "高手" + key, 7)).Body);
                Assert.Contains("高手" + key, (await admin.Get("/admin/level?guid=" + guid)).Body);

                // TopicPostPoints 7 equals the edited PointsLine, so one member topic brings the
                // member exactly to that level.
                await SaveSettings(admin, new Dictionary<string, string>(old) { ["TopicPostPoints"] = "7" });
                var local = Site.Unique("lvc");
                await Site.NewClass(admin, local);
                var name = Site.Unique("lm");
                await Site.Member(name);
                await Site.MemberTopic(name, local, Title("等级"));
                Assert.Equal(7L, Site.Scalar($"SELECT Points FROM TbUser WHERE Username = '{name}'"));
                // Reaching PointsLine exactly is enough for the member's stored LevelName to
                // become the level's name.
                Assert.Equal("高手" + key, Site.Scalar($"SELECT LevelName FROM TbUser WHERE Username = '{name}'"));

                Assert.Contains("等级删除成功", (await admin.Get("/admin/level?delGuid=" + guid)).Body);
                Assert.Equal(0L, Site.Scalar($"SELECT COUNT(*) FROM TbLevel WHERE Key = '{key}'"));
            }
            finally
            {
                // Removes the level even when an assertion fails before the delete step, then
                // restores the settings.
                Site.Execute($"DELETE FROM TbLevel WHERE Key = '{key}'");
                await SaveSettings(admin, old);
            }
        }

        [Fact]
        public async Task FilterWordSendsTopicsToReviewUntilDeleted()
        {
            var admin = await Site.Admin();
            var word = "禁词" + Site.Unique("f");
            var cls = await Site.NewClass(admin, Site.Unique("flc"));
            // Each topic's content ends with the filter word, so only the presence of the filter
            // decides its review state.
            Task<Page> Topic(string title) => admin.Post("/admin/topicpost", new Dictionary<string, string>
            {
                ["TopicInfo.Guid"] = Empty, ["TopicInfo.ClassGuid"] = cls, ["TopicInfo.Topic"] = title,
                ["TopicInfo.Content"] = Content + word, ["TopicInfo.GoldsPrice"] = "0", ["TopicInfo.PointsPrice"] = "0"
            });
            try
            {
                Assert.Contains("过滤器新增成功", (await admin.Post("/admin/filter", new Dictionary<string, string> { ["text"] = word })).Body);
                // Adding the same filter word twice is refused.
                Assert.Contains("过滤器重复", (await admin.Post("/admin/filter", new Dictionary<string, string> { ["text"] = word })).Body);
                var guid = (string)Site.Scalar($"SELECT Guid FROM TbFilter WHERE Text = '{word}'");
                Assert.Contains("/admin/filter?delGuid=" + guid, (await admin.Get("/admin/filter")).Body);

                var hidden = Title("过滤");
                // While the word is filtered, the topic is saved unverified and stays off the
                // anonymous home page.
                Assert.Contains("转入审核区", (await Topic(hidden)).Body);
                Assert.Equal(0L, Site.Scalar($"SELECT IsVerify FROM TbTopic WHERE Topic = '{hidden}'"));
                Assert.DoesNotContain(hidden, (await new Browser().Get("/")).Body);

                Assert.Contains("过滤器删除成功", (await admin.Get("/admin/filter?delGuid=" + guid)).Body);
                var shown = Title("过滤");
                // Once the filter is deleted, the same content is saved as verified with no review
                // notice.
                Assert.DoesNotContain("审核区", (await Topic(shown)).Body);
                Assert.Equal(1L, Site.Scalar($"SELECT IsVerify FROM TbTopic WHERE Topic = '{shown}'"));
            }
            finally
            {
                // Removes the filter row even if a step above failed.
                Site.Execute($"DELETE FROM TbFilter WHERE Text = '{word}'");
            }
        }

        [Fact]
        public async Task UserAddEditWithSwitchesAndFaceThenDeleteWithTopics()
        {
            var admin = await Site.Admin();
            var name = Site.Unique("ua");
            // chk is the confirmation password compared with UserInfo.Password.
            Dictionary<string, string> Add(string chk) => new()
            {
                ["UserInfo.Guid"] = Empty, ["UserInfo.Username"] = name, ["UserInfo.Email"] = name + "@example.com",
                ["UserInfo.Nickname"] = "昵称" + name, ["UserInfo.Password"] = "pass1234", ["chkpwd"] = chk
            };
            // Mismatched passwords are refused before any user is created.
            Assert.Contains("两次密码输入不匹配", (await admin.Post("/admin/userpost", Add("pass9999"))).Body);
            Assert.Contains("注册成功", (await admin.Post("/admin/userpost", Add("pass1234"))).Body);
            var guid = (string)Site.Scalar($"SELECT Guid FROM TbUser WHERE Username = '{name}'");
            var list = await admin.Get("/admin/userlist?key=" + name);
            Assert.Contains("/admin/userpost?guid=" + guid, list.Body);
            // Searching the user list by key finds only this user.
            Assert.Contains("共 1 条", list.Body);
            Assert.Contains("昵称" + name, (await admin.Get("/admin/userpost?guid=" + guid)).Body);

            var cls = Site.Unique("uac");
            await Site.NewClass(admin, cls);
            var title = Title("用户");
            var topic = await Site.MemberTopic(name, cls, title);
            // The admin requests /user/fav for the member's topic and is redirected there; the
            // later delete checks that TbFav holds no row for that topic.
            Assert.Equal(Site.Url + "/user/fav", (await admin.Get("/user/fav?guid=" + topic)).Location);

            // The edit posts identity fields, the admin, verify and authentication switches, and a
            // 2048-byte PNG face image.
            var edited = await PostWithFile(admin, "/admin/userpost", new Dictionary<string, string>
            {
                ["UserInfo.Guid"] = guid, ["UserInfo.Nickname"] = "新昵称" + name, ["UserInfo.IDCard"] = "110101", ["UserInfo.Mobile"] = "13800000000",
                ["UserInfo.RealName"] = "张三", ["UserInfo.IsAdmin"] = "true", ["UserInfo.IsVerify"] = "false", ["UserInfo.IsAuthen"] = "true"
            }, "faceImage", "face.png", 2048);
            Assert.Contains("的资料已修改", edited.Body);
            using (var db = Site.Db())
            {
                var cmd = db.CreateCommand();
                cmd.CommandText = $"SELECT Nickname, Mobile, IsAdmin, IsVerify, IsAuthen, FileFace FROM TbUser WHERE Guid = '{guid}'";
                using var r = cmd.ExecuteReader();
                Assert.True(r.Read());
                // The face is stored as /Content/Faces/{user Guid}.png, so the user's Guid names
                // the saved file.
                Assert.Equal(("新昵称" + name, "13800000000", true, false, true, $"/Content/Faces/{guid}.png"),
                    (r.GetString(0), r.GetString(1), r.GetBoolean(2), r.GetBoolean(3), r.GetBoolean(4), r.GetString(5)));
            }
            Assert.True(File.Exists(Path.Combine(Site.Folder, "Content", "Faces", guid + ".png")));
            // With IsVerify false, the home page login refuses the user even with the right
            // password.
            Assert.Contains("此用户不允许登录", (await new Browser().Post("/home/login", new Dictionary<string, string> { ["username"] = name, ["password"] = "pass1234" })).Body);

            // Deleting the user also removes their topics and the favourite rows for them;
            // deleting again reports that the user is not found.
            Assert.Contains("已成功删除", (await admin.Get("/admin/userlist?delguid=" + guid)).Body);
            Assert.Equal(0L, Site.Scalar($"SELECT COUNT(*) FROM TbUser WHERE Guid = '{guid}'"));
            Assert.Equal(0L, Site.Scalar($"SELECT COUNT(*) FROM TbTopic WHERE Guid = '{topic}'"));
            Assert.Equal(0L, Site.Scalar($"SELECT COUNT(*) FROM TbFav WHERE TopicGuid = '{topic}'"));
            Assert.Contains("没有找到用户信息", (await admin.Get("/admin/userlist?delguid=" + guid)).Body);
        }

        [Fact]
        public async Task SettingsAreShownSavedAndUsedByTheSite()
        {
            var admin = await Site.Admin();
            var old = await SettingForm(admin);
            // The settings form must already carry the expected defaults, plus the mail,
            // registration-mail and post-points fields.
            Assert.Equal("15", old["topicMinLength"]);
            Assert.Equal("true", old["topicVerify"]);
            Assert.True(old.ContainsKey("mailServerHost") && old.ContainsKey("regMailContent") && old.ContainsKey("TopicPostPoints"));
            var siteName = "站名" + Site.Unique("s");
            try
            {
                var cls = await Site.NewClass(admin, Site.Unique("stc"));
                await Site.NewTopic(admin, cls, Title("设置一"));
                await Site.NewTopic(admin, cls, Title("设置二"));
                // A copy of the old form with only the site name and topicPageSize changed.
                var changed = new Dictionary<string, string>(old) { ["name"] = siteName, ["topicPageSize"] = "1" };
                // A 100-byte logo is below the 5120-byte minimum and refused; a 6000-byte one is
                // saved in full as Content/Images/Logo.png.
                Assert.Contains("文件大小必须在 5120", (await PostWithFile(admin, "/admin/setting", changed, "logo", "logo.png", 100)).Body);
                Assert.Contains("成功保存了系统配置", (await PostWithFile(admin, "/admin/setting", changed, "logo", "logo.png", 6000)).Body);
                Assert.Equal("1", (await SettingForm(admin))["topicPageSize"]);

                var home = (await new Browser().Get("/")).Body;
                var verified = (long)Site.Scalar("SELECT COUNT(*) FROM TbTopic WHERE IsVerify = 1");
                // With one topic per page, the home pager shows as many pages as there are
                // verified topics: 12 verified topics gives "共 12 条 第 1/12 页".
                Assert.Contains($"共 {verified} 条 第 1/{verified} 页", Site.Text(home));
                Assert.Contains(siteName, home);
                Assert.Contains("<img src=\"/Content/Images/Logo.png\"", home);
                Assert.Equal(6000, new FileInfo(Path.Combine(Site.Folder, "Content", "Images", "Logo.png")).Length);
            }
            finally
            {
                // Removes the Logo setting row, which SettingForm does not carry, before restoring
                // the old values.
                Site.Execute("DELETE FROM TbSetting WHERE CfgKey = 'Logo'");
                await SaveSettings(admin, old);
            }
            // Once restored, the test site name no longer appears on the home page.
            Assert.DoesNotContain(siteName, (await new Browser().Get("/")).Body);
        }

        [Fact]
        public async Task ThemeListAndSwitch()
        {
            var admin = await Site.Admin();
            var folder = Site.Unique("Theme");
            var dir = Path.Combine(Site.Folder, "Content", "Themes", folder);
            Directory.CreateDirectory(dir);
            // Writes a Theme.config whose /theme/name gives the display name listed on the theme
            // page.
            File.WriteAllText(Path.Combine(dir, "Theme.config"), $"<?xml version=\"1.0\" encoding=\"utf-8\"?><theme><name>测试主题{folder}</name></theme>");
            // Matches the row of the theme in use: its name cell, then its switch link marked as
            // current.
            string Current(string name, string set) => $"{name}</td>\\s*<td><a href=\"[^\"]*\\?set={set}\">使用此主题</a>（当前使用）";
            try
            {
                var list = (await admin.Get("/admin/theme")).Body;
                Assert.Matches(Current("默认主题", "Default"), list);
                Assert.Contains($"测试主题{folder}</td>", list);
                Assert.Contains("/admin/theme?set=" + folder, list);

                // An unknown folder is refused.
                Assert.Contains("主题目录不存在", (await admin.Get("/admin/theme?set=" + folder + "No")).Body);
                // A valid switch redirects back to the theme page and stores the folder name under
                // the Theme setting.
                Assert.Equal(Site.Url + "/admin/theme", (await admin.Get("/admin/theme?set=" + folder)).Location);
                Assert.Equal(folder, Site.Scalar("SELECT CfgValue FROM TbSetting WHERE CfgKey = 'Theme'"));
                list = (await admin.Get("/admin/theme")).Body;
                Assert.Matches(Current("测试主题" + folder, folder), list);
                Assert.DoesNotMatch(Current("默认主题", "Default"), list);
            }
            finally
            {
                // Switches back to Default before deleting the folder, so the site is not left
                // pointing at a removed theme.
                Assert.Equal(Site.Url + "/admin/theme", (await admin.Get("/admin/theme?set=Default")).Location);
                Directory.Delete(dir, true);
            }
            Assert.Equal("Default", Site.Scalar("SELECT CfgValue FROM TbSetting WHERE CfgKey = 'Theme'"));
        }

        [Fact]
        public async Task HtmlBlocksAreEditedAndShownByNameInTheTheme()
        {
            var admin = await Site.Admin();
            var mark = Site.Unique("blk");
            Task<Page> Post(string g, string name, string code) => admin.Post("/admin/htmlblock", new Dictionary<string, string>
            {
                ["HtmlBlockInfo.Guid"] = g, ["HtmlBlockInfo.Name"] = name, ["HtmlBlockInfo.Code"] = code
            });
            string guid = null;
            try
            {
                // A block named "页脚" appears on the anonymous home page, so the theme shows blocks
                // by that fixed name.
                Assert.Contains("代码块新增成功", (await Post(Empty, "页脚", $"<p id=\"{mark}\">脚</p>")).Body);
                guid = (string)Site.Scalar("SELECT Guid FROM TbHtmlBlock WHERE Name = '页脚'");
                Assert.Contains($"<p id=\"{mark}\">脚</p>", (await new Browser().Get("/")).Body);
                // A second block with the same name is refused.
                Assert.Contains("代码块重复", (await Post(Empty, "页脚", "x")).Body);
                Assert.Contains("/admin/htmlblock?delGuid=" + guid, (await admin.Get("/admin/htmlblock")).Body);
                Assert.Contains(mark, (await admin.Get("/admin/htmlblock?guid=" + guid)).Body);

                // After renaming to "页头" with new code, only the new code appears on the home
                // page.
                Assert.Contains("代码块已成功修改", (await Post(guid, "页头", $"<b id=\"{mark}\">头</b>")).Body);
                var home = (await new Browser().Get("/")).Body;
                Assert.Contains($"<b id=\"{mark}\">头</b>", home);
                Assert.DoesNotContain("脚</p>", home);

                Assert.Contains("代码块删除成功", (await admin.Get("/admin/htmlblock?delGuid=" + guid)).Body);
                Assert.DoesNotContain(mark, (await new Browser().Get("/")).Body);
            }
            finally
            {
                // Deletes the block only when it was created, using the Guid recorded above.
                if (guid != null) Site.Execute($"DELETE FROM TbHtmlBlock WHERE Guid = '{guid}'");
            }
        }

        [Fact]
        public async Task TopicListFiltersAndBatchMoveVerifyDelete()
        {
            var admin = await Site.Admin();
            var from = await Site.NewClass(admin, Site.Unique("tlc"));
            var to = await Site.NewClass(admin, Site.Unique("tlc"));
            var title1 = Title("批量一");
            var title2 = Title("批量二");
            var t1 = await Site.NewTopic(admin, from, title1);
            var t2 = await Site.NewTopic(admin, from, title2);
            // Posts a batch action with a mode, comma-separated topic Guids and the target class.
            Task<Page> Batch(string mode, string guids) => admin.Post("/admin/topiclist", new Dictionary<string, string> { ["mode"] = mode, ["guid"] = guids, ["toClassGuid"] = to });

            var inClass = (await admin.Get("/admin/topiclist?classGuid=" + from)).Body;
            Assert.Contains(title1, inClass);
            // The class-filtered list shows a checkbox named guid for each topic.
            Assert.Contains($"name=\"guid\" value=\"{t2}\"", inClass);
            var byKey = (await admin.Get("/admin/topiclist?key=" + Uri.EscapeDataString(title1))).Body;
            Assert.Contains(title1, byKey);
            Assert.DoesNotContain(title2, byKey);

            // Both topics move to the target class in one request.
            Assert.Contains("成功移动了 2 条信息", (await Batch("move", t1 + "," + t2)).Body);
            Assert.Equal(2L, Site.Scalar($"SELECT COUNT(*) FROM TbTopic WHERE ClassGuid = '{to}'"));

            Assert.Contains("成功改变了 1 条信息的审核状态", (await Batch("verify", t1)).Body);
            // After the verify batch, t1 is listed among the unverified topics and t2 is not, so
            // only the listed topic's state changed.
            var unverified = (await admin.Get($"/admin/topiclist?classGuid={to}&verify=false")).Body;
            Assert.Contains(title1, unverified);
            Assert.DoesNotContain(title2, unverified);

            // An empty selection and an unknown mode are both refused before the real delete.
            Assert.Contains("没有任何需要操作的信息", (await Batch("delete", "")).Body);
            Assert.Contains("模式错误", (await Batch("other", t1)).Body);
            Assert.Contains("成功删除了 2 条信息", (await Batch("delete", t1 + "," + t2)).Body);
            Assert.Equal(0L, Site.Scalar($"SELECT COUNT(*) FROM TbTopic WHERE ClassGuid = '{to}'"));
        }

        [Fact]
        public async Task AdminPostsAndEditsTopic()
        {
            var admin = await Site.Admin();
            var local = Site.Unique("tpc");
            var cls = await Site.NewClass(admin, local);
            // The post form lists the new class as an option by its Guid.
            Assert.Contains($"<option value=\"{cls}\">类别{local}</option>", (await admin.Get("/admin/topicpost")).Body);
            Task<Page> Post(string g, string title) => admin.Post("/admin/topicpost", new Dictionary<string, string>
            {
                ["TopicInfo.Guid"] = g, ["TopicInfo.ClassGuid"] = cls, ["TopicInfo.Topic"] = title,
                ["TopicInfo.Content"] = "<p>" + Content + "</p>", ["TopicInfo.GoldsPrice"] = "0", ["TopicInfo.PointsPrice"] = "3"
            });
            // A title under 15 characters is refused with the 15–100 range message.
            Assert.Contains("标题长度必须在 15 - 100 之间", (await Post(Empty, "太短的标题")).Body);
            var title = Title("后台发表");
            Assert.Contains("成功发表了主题", (await Post(Empty, title)).Body);
            var guid = (string)Site.Scalar($"SELECT Guid FROM TbTopic WHERE Topic = '{title}'");
            // The edit form shows the title and the HTML-encoded content.
            var form = (await admin.Get("/admin/topicpost/" + guid)).Body;
            Assert.Contains($"value=\"{title}\"", form);
            Assert.Contains("&lt;p&gt;" + Content, form);

            Assert.Contains("成功修改了主题", (await Post(guid, title + "改")).Body);
            Assert.Equal(title + "改", Site.Scalar($"SELECT Topic FROM TbTopic WHERE Guid = '{guid}'"));
            Assert.Contains(title + "改", (await admin.Get("/admin/topiclist?classGuid=" + cls)).Body);
        }

        [Fact]
        public async Task ExecuteSqlRunsAndCountsStatementsAndRefuses()
        {
            var admin = await Site.Admin();
            var local = Site.Unique("sqc");
            await Site.NewClass(admin, local);
            // Posts the admin password together with the SQL text.
            Task<Page> Run(string pwd, string sql) => admin.Post("/admin/executesql", new Dictionary<string, string> { ["pwd"] = pwd, ["sql"] = sql });
            Assert.Contains("name=\"sql\"", (await admin.Get("/admin/executesql")).Body);

            // With a wrong admin password nothing runs, which Sorting staying 0 confirms.
            Assert.Contains("管理员密码错误", (await Run("wrong1", $"UPDATE TbClass SET Sorting = 9 WHERE Local = '{local}'")).Body);
            Assert.Contains("请设置 SQL 语句", (await Run(Site.AdminPwd, " ")).Body);
            Assert.Equal(0L, Site.Scalar($"SELECT Sorting FROM TbClass WHERE Local = '{local}'"));

            // Two statements with a trailing ";" are reported as 2, so the empty part after the
            // last separator is not counted.
            Assert.Contains("已执行 2 行语句", (await Run(Site.AdminPwd, $"UPDATE TbClass SET Sorting = 9 WHERE Local = '{local}'; UPDATE TbClass SET Meta = 'm' WHERE Local = '{local}';")).Body);
            Assert.Equal(9L, Site.Scalar($"SELECT Sorting FROM TbClass WHERE Local = '{local}'"));
            Assert.Equal("m", Site.Scalar($"SELECT Meta FROM TbClass WHERE Local = '{local}'"));

            // The error in part 2 leaves part 1's change (Sorting 8) in place and part 3 (Sorting
            // 7) never runs, so statements run one at a time without rollback.
            Assert.Contains("语句执行到第 2 部分的时候出错了", (await Run(Site.AdminPwd, $"UPDATE TbClass SET Sorting = 8 WHERE Local = '{local}'; UPDATE NoSuchTable SET x = 1; UPDATE TbClass SET Sorting = 7")).Body);
            Assert.Equal(8L, Site.Scalar($"SELECT Sorting FROM TbClass WHERE Local = '{local}'"));
        }

        [Fact]
        public async Task PageAddEditDeleteAndShownAtItsAddress()
        {
            var admin = await Site.Admin();
            var local = Site.Unique("pg");
            Task<Page> Post(string g, string loc, string title) => admin.Post("/admin/pagepost", new Dictionary<string, string>
            {
                ["PageInfo.Guid"] = g, ["PageInfo.Local"] = loc, ["PageInfo.Title"] = title,
                ["PageInfo.Content"] = $"<p class=\"{local}\">单页正文</p>", ["PageInfo.Sorting"] = "1", ["PageInfo.IsShow"] = "true"
            });
            Assert.Contains("单页新增成功", (await Post(Empty, local, "单页" + local)).Body);
            // A second page with the same local is refused.
            Assert.Contains("文件地址重复", (await Post(Empty, local, "别的单页")).Body);
            var guid = (string)Site.Scalar($"SELECT Guid FROM TbPage WHERE Local = '{local}'");
            var list = (await admin.Get("/admin/pagelist")).Body;
            Assert.Contains("/admin/pagepost/" + guid, list);
            Assert.Contains("/admin/pagelist?delguid=" + guid, list);
            Assert.Contains($"value=\"单页{local}\"", (await admin.Get("/admin/pagepost/" + guid)).Body);
            // The edit form is reachable by Guid and by local.
            Assert.Contains($"value=\"单页{local}\"", (await admin.Get("/admin/pagepost/" + local)).Body);

            Assert.Contains("单页修改成功", (await Post(guid, local, "改名" + local)).Body);
            // The page is served at /home/page/{local} with its new title and content.
            var shown = (await new Browser().Get("/home/page/" + local)).Body;
            Assert.Contains($"<p class=\"{local}\">单页正文</p>", shown);
            Assert.Contains("改名" + local, shown);

            Assert.Contains("页面删除成功", (await admin.Get("/admin/pagelist?delguid=" + guid)).Body);
            // After deletion, that address reports that the page is not found.
            Assert.Contains("页面未找到", (await new Browser().Get("/home/page/" + local)).Body);
        }
    }
}
