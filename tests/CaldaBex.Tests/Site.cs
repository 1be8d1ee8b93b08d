using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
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
        public static readonly string Url = (Environment.GetEnvironmentVariable("CALDABEX_URL") ?? "http://127.0.0.1:18080").TrimEnd('/');
        public static readonly string Folder = Environment.GetEnvironmentVariable("CALDABEX_SITE");
        public const string AdminUid = "admin";
        public const string AdminPwd = "admin123";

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
            var c = new SqliteConnection("Data Source=" + Path.Combine(Folder, "App_Data", "CaldaBex.db"));
            c.Open();
            return c;
        }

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
    }

    public class Page
    {
        public HttpStatusCode Status;
        public string Location;
        public string Body;
    }

    /// <summary>
    /// One visitor: an HttpClient with its own cookies that does not follow redirects.
    /// </summary>
    public class Browser
    {
        readonly HttpClient client;

        public Browser()
        {
            client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
            {
                BaseAddress = new Uri(Site.Url),
                Timeout = TimeSpan.FromMinutes(3)
            };
        }

        static async Task<Page> Read(HttpResponseMessage r) => new Page
        {
            Status = r.StatusCode,
            Location = r.Headers.Location?.ToString(),
            Body = await r.Content.ReadAsStringAsync()
        };

        public async Task<Page> Get(string path) => await Read(await client.GetAsync(path));

        public async Task<Page> Post(string path, IDictionary<string, string> fields) =>
            await Read(await client.PostAsync(path, new FormUrlEncodedContent(fields)));

        /// <summary>Opens a Web Forms page and presses its button with the given fields.</summary>
        public async Task<Page> PostWebForm(string path, string button, IDictionary<string, string> fields)
        {
            var page = await Get(path);
            var form = Regex.Matches(page.Body, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            foreach (var f in fields) form[f.Key] = f.Value;
            form[button] = "go";
            return await Post(path, form);
        }
    }
}
