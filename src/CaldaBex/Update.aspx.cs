/*
 * Upgrades the database schema step by step. The page shows SysPar.SysDbVer, and the button reads
 * Ver from the first TbSys row, picks every listed version number above it in ascending order, and
 * runs ~/Data/Update/{version}.sql for each one. Each script and the matching Ver update run in
 * their own transaction, so a failure stops the loop with earlier versions kept and the failed one
 * undone.
 */
using CaldaBex.Common;
using CaldaBex.Common.Utils;
using CaldaBex.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace CaldaBex {
    public class Update : System.Web.UI.Page {
        protected HtmlForm postForm;
        protected Label currVer;
        protected Button btnUpdate;
        protected Label msg;

        protected void Page_Load(object sender, EventArgs e) {
            if(IsPostBack == false) {

                currVer.Text = SysPar.SysDbVer.ToString();

            }
        }

        protected void btnUpdate_Click(object sender, EventArgs e) {
            try {

                // Each number here must have a matching .sql file under Data/Update; only versions
                // in this list are ever run.
                List<int> vers = new List<int> { 140915002, 140923001, 140924174, 141008001 };

                using(DbMainContainer db = new DbMainContainer()) {
                    var sys = db.TbSys.FirstOrDefault();
                    // No row, or a Ver of 0, means the starting version is unknown, so nothing is
                    // run.
                    if(sys == null || sys.Ver == 0) {
                        this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), null, "alert(\"获取当前数据库版本失败！\");self.location.href='" + Request.FilePath + "'", true);
                        return;
                    }
                    if(sys.Ver == SysPar.SysDbVer) {
                        Response.Redirect(new WebPaths().Home);
                        return;
                    }

                    // Example: a stored Ver of 140923001 gives 140924174 then 141008001; sorting
                    // keeps the order right even if the list above is not.
                    List<int> needUp = vers.Where(w => w > sys.Ver).OrderBy(w => w).ToList();
                    if(needUp.Count == 0) {
                        this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), null, "alert(\"您当前版本的数据库没有更新需求！\");self.location.href='" + Request.FilePath + "'", true);
                        return;
                    } else {

                        foreach(int item in needUp) {

                            // The file is read before its transaction opens, so a missing script
                            // fails in the outer catch after earlier versions are committed.
                            string[] sqlLines = System.IO.File.ReadAllLines(this.Server.MapPath("~/Data/Update/" + item + ".sql"));

                            using(var dbCxtTran = db.Database.BeginTransaction()) {
                                try {

                                    StringBuilder batch = new StringBuilder();
                                    // Same batching as the installer: blank lines and lines
                                    // starting with -- are skipped, a GO line sends the batch, and
                                    // the rest is collected.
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
                                    if(string.IsNullOrWhiteSpace(batch.ToString()) == false) {
                                        db.Database.ExecuteSqlCommand(batch.ToString());
                                    }

                                    // Setting Ver inside the same transaction ties each script to
                                    // its version, so a rerun starts at the first version not
                                    // committed; this statement sets Ver on every TbSys row.
                                    db.Database.ExecuteSqlCommand("UPDATE [TbSys] SET [Ver] = " + item);

                                    dbCxtTran.Commit();
                                } catch(Exception ex) {
                                    // Only this version is undone; earlier ones in this run stay
                                    // committed.
                                    dbCxtTran.Rollback();
                                    this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), null, "alert(\"" + HttpUtility.JavaScriptStringEncode(ex.Message) + "\");self.location.href='" + Request.FilePath + "'", true);
                                    return;
                                }
                            }

                        }


                        this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), null, "alert(\"您系统的数据库已成功升级了！\");self.location.href='./'", true);
                        return;
                    }

                }

            } catch(Exception ex) {
                this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), null, "alert(\"" + HttpUtility.JavaScriptStringEncode(ex.Message) + "\");self.location.href='" + Request.FilePath + "'", true);
            }
        }
    }
}
