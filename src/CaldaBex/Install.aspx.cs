/*
 * Runs the one-time installer form. It checks the four administrator fields and refuses if TbSys
 * already holds a row. It then runs the DbMain.edmx.sql script in GO-separated batches inside one
 * transaction, records SysPar.SysDbVer in TbSys, saves initial settings and the Default theme, and
 * registers the administrator. Every outcome is reported through a registered alert script that
 * reloads this page or goes to the site root.
 */
using CaldaBex.BLL;
using CaldaBex.Common;
using CaldaBex.Common.Utils;
using CaldaBex.Data;
using CaldaBex.Models;
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace CaldaBex {
    public class Install : System.Web.UI.Page {
        protected HtmlForm postForm;
        protected TextBox admUid;
        protected TextBox admPwd;
        protected TextBox admNick;
        protected TextBox admMail;
        protected Button btnInstall;
        protected Label msg;

        protected void Page_Load(object sender, EventArgs e) {
            if(IsPostBack == false) {
            }
        }

        protected void btnInstall_Click(object sender, EventArgs e) {
            try {

                if(string.IsNullOrWhiteSpace(admUid.Text) == true || string.IsNullOrWhiteSpace(admPwd.Text) == true || string.IsNullOrWhiteSpace(admNick.Text) == true || string.IsNullOrWhiteSpace(admMail.Text) == true) {
                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), null, "alert(\"请输入配置信息！\");self.location.href='" + Request.FilePath + "'", true);
                    return;
                }

                // The script is read before any database work, so a missing file fails in the
                // outer catch with nothing changed.
                string[] sqlLines = System.IO.File.ReadAllLines(this.Server.MapPath("~/Data/DbMain.edmx.sql"));

                using(DbMainContainer db = new DbMainContainer()) {

                    //已经安装过的系统不可再次安装
                    bool installed;
                    // A failing query, such as one against a table that does not exist yet, counts
                    // as not installed, so a fresh database can proceed.
                    try { installed = db.TbSys.Any(); } catch(Exception) { installed = false; }
                    if(installed == true) {
                        this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), null, "alert(\"系统已经安装，不可重复安装！\");self.location.href='./'", true);
                        return;
                    }

                    using(var dbCxtTran = db.Database.BeginTransaction()) {
                        try {

                            StringBuilder batch = new StringBuilder();
                            // Blank lines and lines starting with -- are skipped, though an
                            // indented comment line is kept. A line that trims to GO in any letter
                            // case sends the collected batch, and all other lines are collected;
                            // for example CREATE A, GO, CREATE B gives two commands.
                            foreach(string sqlLine in sqlLines) {
                                if(string.IsNullOrWhiteSpace(sqlLine) == false) {
                                    if(sqlLine.StartsWith("--") == false) {
                                        if(sqlLine.Trim().ToUpper() == "GO") {
                                            if(string.IsNullOrWhiteSpace(batch.ToString()) == false) {
                                                db.Database.ExecuteSqlCommand(batch.ToString());
                                            }
                                            batch = new StringBuilder();
                                        } else {
                                            batch.AppendLine(sqlLine);
                                        }

                                    }
                                }
                            }
                            // Sends the last batch when the script does not end with a GO line.
                            if(string.IsNullOrWhiteSpace(batch.ToString()) == false) {
                                db.Database.ExecuteSqlCommand(batch.ToString());
                            }

                            dbCxtTran.Commit();
                        } catch(Exception ex) {
                            // Rolling back undoes every batch already run, and the message is
                            // JavaScript-encoded so it fits inside the alert's quoted string.
                            dbCxtTran.Rollback();
                            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), null, "alert(\"" + HttpUtility.JavaScriptStringEncode(ex.Message) + "\");self.location.href='" + Request.FilePath + "'", true);
                            return;
                        }
                    }

                    // This row is written after the commit; its presence is what the installed
                    // check above tests, and Update reads its Ver.
                    db.TbSys.Add(new TbSys() {
                        Ver = SysPar.SysDbVer
                    });
                    db.SaveChanges();
                }

                //初始配置信息
                using(BLLSetting bll = new BLLSetting()) {
                    bll.SaveSetting("", "", true, true, 15, 20, 10, 12, 15, 15, 0, 1, "", 0, "", "", "", "", 1, null);
                    bll.SaveTheme("Default");
                }

                //添加管理员
                using(BLLUser bll = new BLLUser()) {
                    // By now the schema and the TbSys row are saved, so if registration fails, a
                    // resubmit is refused by the installed check.
                    var registerResult = bll.Register(admUid.Text, admMail.Text, admNick.Text, admPwd.Text, admPwd.Text, false);
                    if(registerResult.IsSuccess == true) {
                        TbUser user = registerResult.ResultModel;
                        bll.UpdateUserSwitch(user.Guid, true, true, false);
                    } else {
                        this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), null, "alert(\"" + FormatUtil.HtmlEncode(registerResult.Message) + "\");self.location.href='" + Request.FilePath + "'", true);
                        return;
                    }
                }

                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), null, "alert(\"成功安装了系统！请尽快删除此文件！！\");self.location.href='./'", true);
                return;

            } catch(Exception ex) {
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), null, "alert(\"" + HttpUtility.JavaScriptStringEncode(ex.Message) + "\");self.location.href='" + Request.FilePath + "'", true);
            }
        }
    }
}
