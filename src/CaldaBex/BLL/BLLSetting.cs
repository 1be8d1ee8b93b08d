/*
 * Stores community settings as key/value rows in TbSetting and records which theme folder is in
 * use. SaveSetting turns each argument into a TbSetting keyed by the string form of a
 * SettingConfigValue member. If a logo file is sent, it uploads the file and adds its path as one
 * more row. It then inserts or updates every row by key and saves them with a single SaveChanges.
 * SaveTheme checks that the named folder exists under the application's Content/Themes and does
 * the same insert-or-update for the Theme key alone. Both read HttpContext.Current, so they need a
 * live web request.
 */
using System;
using System.Web.Mvc;
using System.Linq;
using CaldaBex.Data;
using CaldaBex.Common;
using CaldaBex.Common.Utils;
using System.Collections.Generic;
using System.Web;
using System.IO;

namespace CaldaBex.BLL
{
    /// <summary>
    /// 设置业务逻辑
    /// </summary>
    public class BLLSetting : _BLLBase
    {
        /// <summary>
        /// 保存社区设置选项
        /// </summary>
        /// <param name="name"></param>
        /// <param name="intro"></param>
        /// <param name="topicVerify"></param>
        /// <param name="replyVerify"></param>
        /// <param name="topicMinLength"></param>
        /// <param name="topicContentMinLength"></param>
        /// <param name="replyContentMinLength"></param>
        /// <param name="topicPageSize"></param>
        /// <param name="replyPageSize"></param>
        /// <param name="globalLastNumber"></param>
        /// <param name="logo"></param>
        /// <returns></returns>
        public BLLResult<List<TbSetting>> SaveSetting(
            string name,
            string intro,
            bool topicVerify,
            bool replyVerify,
            int topicMinLength,
            int topicContentMinLength,
            int replyContentMinLength,
            int topicPageSize,
            int replyPageSize,
            int globalLastNumber,
            int topicPostPoints,
            int editTimeHours,
            string mailServerHost,
            int mailServerPort,
            string mailServerUid,
            string mailServerPwd,
            string mailServerFrom,
            string regMailContent,
            int regPostMinute,
            HttpPostedFileBase logo)
        {
            // Until every step succeeds, IsSuccess stays false and ResultModel stays unset, so an
            // early return tells the caller that nothing was stored.
            var res = new BLLResult<List<TbSetting>>();

            var list = new List<TbSetting>();
            // Convert.ToString on an enum value gives the member name, such as "Name", and this
            // name is the CfgKey that the upsert below matches on.
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.Name),
                CfgName = "社区名称",
                CfgValue = name
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.Intro),
                CfgName = "社区介绍",
                CfgValue = intro
            });
            // Booleans are stored as their text form, "True" or "False", and integers as their
            // decimal text, so readers must parse CfgValue back from these strings.
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.TopicVerify),
                CfgName = "话题审核模式",
                CfgValue = Convert.ToString(topicVerify)
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.ReplyVerify),
                CfgName = "评论审核模式",
                CfgValue = Convert.ToString(replyVerify)
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.TopicMinLength),
                CfgName = "信息标题最小长度",
                CfgValue = Convert.ToString(topicMinLength)
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.TopicContentMinLength),
                CfgName = "话题内容最小长度",
                CfgValue = Convert.ToString(topicContentMinLength)
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.ReplyContentMinLength),
                CfgName = "评论内容最小长度",
                CfgValue = Convert.ToString(replyContentMinLength)
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.TopicPageSize),
                CfgName = "每页显示话题数",
                CfgValue = Convert.ToString(topicPageSize)
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.ReplyPageSize),
                CfgName = "每页显示评论数",
                CfgValue = Convert.ToString(replyPageSize)
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.GlobalLastNumber),
                CfgName = "全局最后操作信息数",
                CfgValue = Convert.ToString(globalLastNumber)
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.TopicPostPoints),
                CfgName = "发布每条信息得到的积分",
                CfgValue = Convert.ToString(topicPostPoints)
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.EditTimeHours),
                CfgName = "编辑信息的间隔小时数",
                CfgValue = Convert.ToString(editTimeHours)
            });
            // String arguments go into CfgValue as passed, with no Convert call, so a null
            // argument is stored as a null value.
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.MailServerHost),
                CfgName = "邮件发送服务器地址",
                CfgValue = mailServerHost
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.MailServerPort),
                CfgName = "邮件发送服务器端口号",
                CfgValue = Convert.ToString(mailServerPort)
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.MailServerUid),
                CfgName = "邮件服务器用户名",
                CfgValue = mailServerUid
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.MailServerPwd),
                CfgName = "邮件服务器密码",
                CfgValue = mailServerPwd
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.MailServerFrom),
                CfgName = "邮件发送源地址",
                CfgValue = mailServerFrom
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.RegMailContent),
                CfgName = "新用户注册邮件内容",
                CfgValue = regMailContent
            });
            list.Add(new TbSetting
            {
                CfgKey = Convert.ToString(SettingConfigValue.RegPostMinute),
                CfgName = "新用户发表间隔分钟数",
                CfgValue = Convert.ToString(regPostMinute)
            });

            //上传图片
            if (logo != null && logo.ContentLength > 0)
            {
                // The extension is taken from the client file name with its case kept, for example
                // "logo.png" gives ".png", and it becomes part of the saved file name.
                var ext = Path.GetExtension(logo.FileName);
                // 2097152 is 2×1024×1024 and 5120 is 5×1024. When ApplicationPath is "/app",
                // AppendTrailingSlash makes it "/app/", so the path becomes
                // "/app/Content/Images/Logo.png". A logo with a different extension is saved under
                // a different file name.
                var uploadResult = new UploadUtil
                {
                    Exts = new[] { ".PNG", ".GIF", ".JPG" },
                    MaxLen = 2097152L,
                    MinLen = 5120L,
                    SaveServerPath = string.Format("{0}Content/Images/Logo{1}", VirtualPathUtility.AppendTrailingSlash(HttpContext.Current.Request.ApplicationPath), ext)
                }.UploadHttpPostedFile(logo, false);
                // The Logo row is added only after a successful upload, and when no file is sent
                // the stored Logo row is left as it is.
                if (uploadResult.IsSuccess)
                {
                    list.Add(new TbSetting
                    {
                        CfgKey = Convert.ToString(SettingConfigValue.Logo),
                        CfgName = "站点图标路径",
                        CfgValue = uploadResult.ServerFilePath
                    });
                }
                else
                {
                    // Returning here, before the upsert loop, means that a failed upload also
                    // leaves every other setting unsaved, and the caller receives the upload's own
                    // message.
                    res.Message = uploadResult.Message;
                    return res;
                }
            }

            // Each item is looked up by key. A missing key inserts the new object, and an existing
            // row has its name, intro and value overwritten. The items never set CfgIntro, so it
            // is written with its default value.
            list.ForEach(item =>
            {
                // SingleOrDefault throws if two stored rows share the same CfgKey.
                var model = DB.TbSetting.SingleOrDefault(w => w.CfgKey == item.CfgKey);
                if (model == null)
                    DB.TbSetting.Add(item);
                else
                {
                    model.CfgName = item.CfgName;
                    model.CfgIntro = item.CfgIntro;
                    model.CfgValue = item.CfgValue;
                }
            });
            // A single SaveChanges writes all the inserts and updates from the loop at the same
            // time.
            DB.SaveChanges();
            res.IsSuccess = true;
            res.Message = "成功保存了系统配置";
            // ResultModel holds the objects built in this method, not the tracked rows that were
            // updated, so for existing keys it reflects the new values but not the stored row
            // instances.
            res.ResultModel = list;
            return res;
        }

        /// <summary>
        /// 保存主题设置
        /// </summary>
        /// <param name="themeName"></param>
        /// <returns></returns>
        public BLLResult<string> SaveTheme(string themeName)
        {
            var res = new BLLResult<string>();
            // A null, empty or whitespace-only name is rejected before any path is built or the
            // disk is checked.
            if (string.IsNullOrWhiteSpace(themeName))
                res.Message = "主题文件夹名称不可为空";
            else
            {
                //源目录
                var dir = string.Format("{0}Content/Themes/{1}", VirtualPathUtility.AppendTrailingSlash(HttpContext.Current.Request.ApplicationPath), themeName);
                // MapPath turns the virtual theme folder path into a physical path, and only an
                // existing directory lets the setting be saved.
                if (Directory.Exists(HttpContext.Current.Server.MapPath(dir)))
                {
                    var theme = new TbSetting
                    {
                        CfgKey = Convert.ToString(SettingConfigValue.Theme),
                        CfgName = "主题样式",
                        CfgValue = themeName
                    };
                    // The same insert-or-update rule as in SaveSetting is applied, but only to the
                    // single Theme key.
                    var model = DB.TbSetting.SingleOrDefault(w => w.CfgKey == theme.CfgKey);
                    if (model == null)
                        DB.TbSetting.Add(theme);
                    else
                    {
                        model.CfgName = theme.CfgName;
                        model.CfgIntro = theme.CfgIntro;
                        model.CfgValue = theme.CfgValue;
                    }
                    DB.SaveChanges();
                    res.IsSuccess = true;
                    res.Message = "成功设置了主题样式";
                    // On success, the caller gets back the folder name that was stored.
                    res.ResultModel = theme.CfgValue;
                }
                else
                    res.Message = "主题目录不存在，请检查";
            }
            return res;
        }
    }
}
