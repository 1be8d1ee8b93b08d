/*
 * Tests Install.aspx and Update.aspx against the running site, reading and editing its SQLite
 * database directly through Site. The first test relies on Site.Installed having installed the
 * site once for the run. The second test lowers the stored version, restarts the site and runs the
 * update. It then expects the version to be raised back, so the database is current again for the
 * tests that follow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace CaldaBex.Tests
{
    /// <summary>Install.aspx and Update.aspx.</summary>
    public class SetupTests
    {
        [Fact]
        public async Task InstallCreatesSiteThenRefusesSecondInstallAndEmptyFields()
        {
            // Reading Site.Installed runs the first install if no test has done so yet, so this
            // holds whatever order the tests run in.
            Assert.Contains("成功安装了系统", Site.Installed);
            // Install stores the same version that the update script 141008001.sql raises an older
            // database to.
            Assert.Equal(141008001L, Site.Scalar("SELECT Ver FROM TbSys"));
            Assert.Equal("Default", Site.Scalar("SELECT CfgValue FROM TbSetting WHERE CfgKey = 'Theme'"));
            Assert.Equal(1L, Site.Scalar("SELECT IsAdmin FROM TbUser WHERE Username = 'admin'"));

            var b = new Browser();
            // A second install with another admin must be refused without adding that user.
            var again = await b.PostWebForm("/Install.aspx", "btnInstall", new Dictionary<string, string>
            {
                ["admUid"] = "other", ["admPwd"] = "x123456", ["admNick"] = "其他", ["admMail"] = "other@example.com"
            });
            Assert.Contains("系统已经安装，不可重复安装", again.Body);
            Assert.Equal(0L, Site.Scalar("SELECT COUNT(*) FROM TbUser WHERE Username = 'other'"));

            // An empty admPwd is refused even though the site is already installed.
            var empty = await b.PostWebForm("/Install.aspx", "btnInstall", new Dictionary<string, string>
            {
                ["admUid"] = "other", ["admPwd"] = "", ["admNick"] = "其他", ["admMail"] = "other@example.com"
            });
            Assert.Contains("请输入配置信息", empty.Body);
        }

        [Fact]
        public async Task OldDatabaseIsSentToUpdateAndRaised()
        {
            Assert.Contains("成功安装了系统", Site.Installed);
            var b = new Browser();

            // On a current database the update button only redirects to the site root; Browser
            // does not follow redirects, so the 302 is seen here.
            var current = await b.PostWebForm("/Update.aspx", "btnUpdate", new Dictionary<string, string>());
            Assert.Equal(HttpStatusCode.Found, current.Status);
            Assert.Equal(Site.Url + "/", current.Location);

            // an older database, and the site restarted (it checks the version once per start)
            Site.Execute("UPDATE TbSys SET Ver = 140915002");
            // Touching Web.config restarts the ASP.NET application; the loop polls once a second,
            // up to 60 times, until a request comes back as a redirect.
            File.SetLastWriteTimeUtc(Path.Combine(Site.Folder, "Web.config"), DateTime.UtcNow);
            Page home = null;
            for (int i = 0; i < 60 && home?.Status != HttpStatusCode.Found; i++)
            {
                await Task.Delay(1000);
                try { home = await b.Get("/etapi/check?topic=x"); }
                catch (System.Net.Http.HttpRequestException) { } // a request cut off while the site restarts
            }
            Assert.Equal(Site.Url + "/Update.aspx", home.Location);

            // a script whose separator line has spaces around GO and whose last batch has no GO after it
            var script = Path.Combine(Site.Folder, "Data", "Update", "141008001.sql");
            // The script's text is kept so that the finally block restores it even if the post
            // throws.
            var shipped = File.ReadAllText(script);
            // This appends a no-op batch, a GO line with spaces around it, and a final INSERT with
            // no GO after it; the row count below proves that last batch ran.
            File.AppendAllText(script, "\nUPDATE TbFilter SET Text = Text\n GO \nINSERT INTO TbFilter ([Guid], [Text], [AddTime], [LastTime]) VALUES ('"
                + Guid.NewGuid() + "', '升级末批', '2014-10-08 00:00:00', '2014-10-08 00:00:00')\n");
            Page raised;
            try { raised = await b.PostWebForm("/Update.aspx", "btnUpdate", new Dictionary<string, string>()); }
            finally { File.WriteAllText(script, shipped); }
            Assert.Contains("您系统的数据库已成功升级了", raised.Body);
            Assert.Equal(1L, Site.Scalar("SELECT COUNT(*) FROM TbFilter WHERE Text = '升级末批'"));
            Assert.Equal(141008001L, Site.Scalar("SELECT Ver FROM TbSys"));
            // After the update the API answers normally instead of redirecting to Update.aspx.
            Assert.Equal("[no]", (await b.Get("/etapi/check?topic=x")).Body);
        }
    }
}
