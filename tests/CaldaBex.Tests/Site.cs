using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaldaBex.Tests
{
    /// <summary>
    /// The site started by test.sh: its address, its folder and database, and browsers that keep their cookies.
    /// </summary>
    public static class Site
    {
        /// <summary>
        /// The trailing slash is trimmed so that Url + "/home/login" matches the absolute Location
        /// headers the tests compare against.
        /// </summary>
        public static readonly string Url = (Environment.GetEnvironmentVariable("CALDABEX_URL") ?? "http://127.0.0.1:18080").TrimEnd('/');
        public static readonly string Folder = Environment.GetEnvironmentVariable("CALDABEX_SITE");
        public const string AdminUid = "admin";
        public const string AdminPwd = "admin123";

        /// <summary>
        /// Lazy runs the install once, on first use, and every later caller gets the same answer.
        /// An exception is cached too, so if the install fails, every test fails with it. The
        /// Result call blocks until the post is done.
        /// </summary>
        static readonly Lazy<string> install = new Lazy<string>(() =>
        {
            var b = new Browser();
            return b.PostWebForm("/Install.aspx", "btnInstall", new Dictionary<string, string>
            {
                ["admUid"] = AdminUid, ["admPwd"] = AdminPwd, ["admNick"] = "站长", ["admMail"] = "admin@example.com"
            }).Result.Body;
        });

        /// <summary>What the first install answered; every test starts on an installed site.</summary>
        public static string Installed => install.Value;

        public static SqliteConnection Db()
        {
            // Each call opens a new connection, which the caller must dispose. If CALDABEX_SITE is
            // unset, Folder is null and Path.Combine throws.
            var c = new SqliteConnection("Data Source=" + Path.Combine(Folder, "App_Data", "CaldaBex.db"));
            c.Open();
            return c;
        }

        /// <summary>
        /// SQLite integers come back as long, which is why the tests compare against 0L or 1L. The
        /// result is null when no row matches.
        /// </summary>
        public static object Scalar(string sql)
        {
            using var c = Db();
            using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            return cmd.ExecuteScalar();
        }

        public static void Execute(string sql)
        {
            using var c = Db();
            using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        /// <summary>The visible text of a page, tags removed.</summary>
        public static string Text(string html) =>
            WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<(script|style)[^>]*>.*?</\\1>", "", RegexOptions.Singleline), "<[^>]+>", " "));

        /// <summary>The visible text of the page's own part (the layout's menus and lists left out).</summary>
        public static string Main(string html)
        {
            // If either marker is missing or they are out of order, the whole page is used.
            int start = html.IndexOf("<div id=\"main\">"), end = html.IndexOf("<div id=\"side\">");
            return Text(start >= 0 && end > start ? html.Substring(start, end - start) : html);
        }

        static int serial;

        /// <summary>A name not used before in this run (letters and digits, starts with a letter).</summary>
        public static string Unique(string prefix) => prefix + Interlocked.Increment(ref serial) + DateTime.Now.ToString("ssfff");

        /// <summary>The administrator, logged in through the admin login form.</summary>
        public static async Task<Browser> Admin()
        {
            Assert.Contains("成功安装了系统", Installed);
            var b = new Browser();
            var r = await b.Post("/admin/login", new Dictionary<string, string> { ["uid"] = AdminUid, ["pwd"] = AdminPwd });
            Assert.Equal(HttpStatusCode.Found, r.Status);
            return b;
        }

        /// <summary>A new member registered through the register form (and so logged in); unless told otherwise,
        /// its PostEnableTime (now + RegPostMinute) is set back so that it may post at once.</summary>
        public static async Task<Browser> Member(string username, string password = "pass1234", bool canPostNow = true)
        {
            Assert.Contains("成功安装了系统", Installed);
            var b = new Browser();
            var r = await b.Post("/home/reg", new Dictionary<string, string>
            {
                ["username"] = username, ["email"] = username + "@example.com", ["nickname"] = username,
                ["password"] = password, ["chkpassword"] = password
            });
            Assert.Contains("注册成功", r.Body);
            // Usernames go straight into the SQL text, so they must hold no quote. Unique names
            // hold only letters and digits.
            if (canPostNow) Execute($"UPDATE TbUser SET PostEnableTime = '2000-01-01 00:00:00' WHERE Username = '{username}'");
            return b;
        }

        /// <summary>A new class made through the admin class form; returns its Guid.</summary>
        public static async Task<string> NewClass(Browser admin, string local, int limitPoints = 0)
        {
            // An empty Guid asks the form to add a new class rather than edit one.
            var r = await admin.Post("/admin/class", new Dictionary<string, string>
            {
                ["ClassInfo.Guid"] = Guid.Empty.ToString(), ["ClassInfo.Name"] = "类别" + local, ["ClassInfo.Local"] = local,
                ["ClassInfo.PageSize"] = "20", ["ClassInfo.IsShow"] = "true", ["ClassInfo.IsUserPost"] = "true",
                ["ClassInfo.IsPostReview"] = "true", ["ClassInfo.LimitPoints"] = limitPoints.ToString()
            });
            Assert.Contains("类别已成功增加", r.Body);
            // The class is looked up by Local, so each Local must be unique.
            return (string)Scalar($"SELECT Guid FROM TbClass WHERE Local = '{local}'");
        }

        /// <summary>A topic of a member, posted through the remote posting API (no captcha there); returns its Guid.</summary>
        public static async Task<string> MemberTopic(string username, string classLocal, string title)
        {
            // The classGuid field is given the class's Local. The password is Member's default, so
            // this only works for members made without another password.
            var r = await new Browser().Post("/etapi/datapost", new Dictionary<string, string>
            {
                ["topic"] = title, ["content"] = "会员通过远程接口发表的内容，长度已经超过二十个字。", ["username"] = username,
                ["password"] = "pass1234", ["classGuid"] = classLocal
            });
            Assert.Equal("1[ok]", r.Body);
            // Topics are found by title, so every title in a run must be unique.
            return (string)Scalar($"SELECT Guid FROM TbTopic WHERE Topic = '{title}'");
        }

        /// <summary>The settings as Install.aspx saves them.</summary>
        public static readonly Dictionary<string, string> InstallSettings = new Dictionary<string, string>
        {
            ["name"] = "", ["intro"] = "", ["topicVerify"] = "on", ["replyVerify"] = "on", ["topicMinLength"] = "15",
            ["topicContentMinLength"] = "20", ["replyContentMinLength"] = "10", ["topicPageSize"] = "12", ["replyPageSize"] = "15",
            ["globalLastNumber"] = "15", ["TopicPostPoints"] = "0", ["editTimeHours"] = "1", ["mailServerHost"] = "",
            ["mailServerPort"] = "0", ["mailServerUid"] = "", ["mailServerPwd"] = "", ["mailServerFrom"] = "",
            ["regMailContent"] = "", ["regPostMinute"] = "1"
        };

        /// <summary>Saves the install settings with some changed through the admin settings form (null: as installed).</summary>
        public static async Task SaveSettings(Browser admin, IDictionary<string, string> changes = null)
        {
            // Every install setting is sent each time. Changes only override values, and keys not
            // in InstallSettings are never sent.
            var form = new MultipartFormDataContent();
            foreach (var f in InstallSettings)
                form.Add(new StringContent(changes != null && changes.ContainsKey(f.Key) ? changes[f.Key] : f.Value), f.Key);
            var r = await admin.Send("/admin/setting", form);
            Assert.Contains("成功保存了系统配置", r.Body);
        }

        /// <summary>A new topic posted through the admin topic form; returns its Guid.</summary>
        public static async Task<string> NewTopic(Browser admin, string classGuid, string title, string content = "这是一段足够长的主题内容，用来满足内容长度的要求。", int pointsPrice = 0)
        {
            var r = await admin.Post("/admin/topicpost", new Dictionary<string, string>
            {
                ["TopicInfo.Guid"] = Guid.Empty.ToString(), ["TopicInfo.ClassGuid"] = classGuid, ["TopicInfo.Topic"] = title,
                ["TopicInfo.Content"] = content, ["TopicInfo.GoldsPrice"] = "0", ["TopicInfo.PointsPrice"] = pointsPrice.ToString()
            });
            Assert.Contains("成功发表了主题", r.Body);
            return (string)Scalar($"SELECT Guid FROM TbTopic WHERE Topic = '{title}'");
        }
    }

    public class Page
    {
        public HttpStatusCode Status;
        public string Location;
        public string Body;
        public string SetCookie;
    }

    /// <summary>
    /// One visitor: an HttpClient with its own cookies that does not follow redirects.
    /// </summary>
    public class Browser
    {
        readonly HttpClient client;

        public Browser()
        {
            // Redirects are not followed, so tests can check the 302 and its Location. Each
            // Browser has its own CookieContainer, so each login stays separate.
            client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
            {
                BaseAddress = new Uri(Site.Url),
                Timeout = TimeSpan.FromMinutes(3)
            };
        }

        /// <summary>
        /// The body is read whatever the status. SetCookie is empty when no Set-Cookie header came.
        /// </summary>
        static async Task<Page> Read(HttpResponseMessage r) => new Page
        {
            Status = r.StatusCode,
            Location = r.Headers.Location?.ToString(),
            SetCookie = string.Join("\n", r.Headers.TryGetValues("Set-Cookie", out var cookies) ? cookies : new string[0]),
            Body = await r.Content.ReadAsStringAsync()
        };

        public async Task<Page> Get(string path) => await Read(await client.GetAsync(path));

        public async Task<Page> Post(string path, IDictionary<string, string> fields) =>
            await Read(await client.PostAsync(path, new FormUrlEncodedContent(fields)));

        public async Task<Page> Send(string path, HttpContent content) => await Read(await client.PostAsync(path, content));

        /// <summary>
        /// GetByteArrayAsync throws on a non-success status, so this also asserts the path answers.
        /// </summary>
        public async Task<byte[]> Bytes(string path) => await client.GetByteArrayAsync(path);

        /// <summary>Opens a Web Forms page and presses its button with the given fields.</summary>
        public async Task<Page> PostWebForm(string path, string button, IDictionary<string, string> fields)
        {
            var page = await Get(path);
            // Only hidden fields named "__" plus capitals are copied, such as the view state. The
            // regex expects the attributes in the order type, name, id, value. Values are decoded
            // because they are posted again URL-encoded.
            var form = Regex.Matches(page.Body, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            foreach (var f in fields) form[f.Key] = f.Value;
            // Web Forms knows which button was pressed from its name being present in the post.
            // Its value does not matter.
            form[button] = "go";
            return await Post(path, form);
        }
    }
}
