/*
 * Business-layer operations on user accounts, all working through the DB context and Cfg settings
 * inherited from _BLLBase: registration, password and third-party sign-in, password reset and
 * change, profile and flag edits, deletion, gold and point balances with level lookup, single and
 * paged queries, reminders and topic favourites. Each method builds a BLLResult and returns it
 * early with only Message set when a check fails; IsSuccess is set to true only on the success
 * paths. Sign-in state crosses calls through the cookie dictionary under WebConfig.CookieKey:
 * Login(apisign) stores _TEMP_APISIGN when no account matches, and a following Register or
 * password Login removes it and binds it to the account as ApiSig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Web;
using CaldaBex.Common;
using CaldaBex.Common.Utils;
using CaldaBex.Data;

namespace CaldaBex.BLL
{
    /// <summary>
    /// Holds no fields of its own, so the only state linking one call to the next is the database
    /// and the cookie.
    /// </summary>
    public class BLLUser : _BLLBase
    {
        /// <summary>
        /// 用户注册
        /// </summary>
        public BLLResult<TbUser> Register(string uid, string email, string nick, string pwd, string chkpwd, bool autoLogin)
        {
            // Created up front so every validation branch below can return it with just a Message.
            BLLResult<TbUser> result = new BLLResult<TbUser>();

            // chkpwd is not checked here; a missing confirmation is caught by the Equals
            // comparison further down instead.
            if (string.IsNullOrWhiteSpace(uid) || string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(nick) || string.IsNullOrWhiteSpace(pwd))
            {
                result.Message = "请输入用户名、邮箱地址、昵称和密码";
                return result;
            }

            // Length bounds 3 and 10 are passed to VerifyUtil.IsUsername and repeated in the
            // message, so both must change together.
            if (!VerifyUtil.IsUsername(uid, 3, 10))
            {
                result.Message = "用户名必须为字母开头的无特殊符号字符串，且长度必须在 3 至 10 之间";
                return result;
            }

            if (!VerifyUtil.IsEmail(email))
            {
                result.Message = "您输入的不是正确的邮箱地址";
                return result;
            }

            // Email, username and nickname are checked for uniqueness in that order, so when
            // several collide only the email message is shown; these checks also keep the later
            // SingleOrDefault lookups by username from finding two rows.
            if (DB.TbUser.Count(w => w.Email == email) > 0)
            {
                result.Message = "邮箱已被注册，请重新输入";
                return result;
            }

            if (DB.TbUser.Count(w => w.Username == uid) > 0)
            {
                result.Message = "用户名已存在，请重新输入";
                return result;
            }

            if (DB.TbUser.Count(w => w.Nickname == nick) > 0)
            {
                result.Message = "昵称已存在，请重新输入";
                return result;
            }

            // pwd is known to be non-blank here, so Equals cannot be called on null; a null chkpwd
            // simply compares unequal.
            if (!pwd.Equals(chkpwd))
            {
                result.Message = "两次密码输入不匹配，请重新输入";
                return result;
            }

            // IsVerify is true so Login accepts the account at once; PostEnableTime lies
            // RegPostMinute minutes ahead, e.g. a setting of 30 at 10:00 gives 10:30.
            TbUser user = new TbUser
            {
                Guid = Guid.NewGuid(),
                Username = uid,
                Email = email,
                Password = PasswordUtil.Encode(pwd),
                Nickname = nick,
                LastIP = MachineUtil.ClientIP,
                LastTime = DateTime.Now,
                IsVerify = true,
                PostEnableTime = DateTime.Now.AddMinutes(Cfg.GetInt(SettingConfigValue.RegPostMinute))
            };

            // Read once and reused both for the pending third-party sign and for the auto-login
            // entries, then written back as a whole at the end.
            Dictionary<string, string> cookies = CookieUtil.Get(WebConfig.CookieKey);

            string apisign = null;

            if (cookies.ContainsKey("_TEMP_APISIGN"))
            {
                apisign = cookies["_TEMP_APISIGN"];

                // Removing the key only changes the local dictionary; it takes effect when the
                // dictionary is saved back by CookieUtil.Set.
                cookies.Remove("_TEMP_APISIGN");
            }

            if (!string.IsNullOrWhiteSpace(apisign))
            {
                user.ApiSig = apisign;
            }

            // The account is saved before any mail is sent, so an exception from Send leaves the
            // account stored but skips the cookie update and the result.
            DB.TbUser.Add(user);

            DB.SaveChanges();

            // A blank template skips the welcome mail entirely; otherwise the placeholders are
            // filled, with {PASSWORD} receiving the password as typed rather than the encoded
            // form.
            string mailContent = Cfg.GetString(SettingConfigValue.RegMailContent);

            if (!string.IsNullOrWhiteSpace(mailContent))
            {
                mailContent = mailContent.Replace("{USERNAME}", user.Username);
                mailContent = mailContent.Replace("{PASSWORD}", pwd);
                mailContent = mailContent.Replace("{NICKNAME}", user.Nickname);
                mailContent = mailContent.Replace("{EMAIL}", user.Email);

                MailUtil mailUtil = new MailUtil(Cfg.GetString(SettingConfigValue.MailServerHost), Cfg.GetInt(SettingConfigValue.MailServerPort), Cfg.GetString(SettingConfigValue.MailServerUid), Cfg.GetString(SettingConfigValue.MailServerPwd));

                mailUtil.Send(Cfg.GetString(SettingConfigValue.MailServerFrom), user.Email, string.Format("[{0}] 欢迎您的到来",Cfg.GetString(SettingConfigValue.Name)), mailContent, true);
            }

            // Existing keys are removed first because Dictionary.Add throws on a duplicate key;
            // PASSWORD holds the encoded value, which Login with isCookie true compares as is.
            if (autoLogin == true)
            {
                if (cookies.ContainsKey("USERNAME"))
                {
                    cookies.Remove("USERNAME");
                }

                if (cookies.ContainsKey("PASSWORD"))
                {
                    cookies.Remove("PASSWORD");
                }

                cookies.Add("USERNAME", uid);
                cookies.Add("PASSWORD", user.Password);
            }

            // Written even when autoLogin is false so that the removal of _TEMP_APISIGN reaches
            // the client.
            CookieUtil.Set(WebConfig.CookieKey, cookies);

            result.Message = string.Format("恭喜，用户 {0} 注册成功", nick);
            result.ResultModel = user;
            result.IsSuccess = true;
            return result;
        }

        /// <summary>
        /// 本站登录
        /// </summary>
        /// <param name="isCookie">pwd 是否为登录 Cookie 里保存的密码散列</param>
        public BLLResult<TbUser> Login(string uid, string pwd, bool isCookie = false)
        {
            // Password sign-in: finds the account by username, checks the password, blocks
            // unverified accounts, then records the visit and refreshes the login cookie.
            BLLResult<TbUser> result = new BLLResult<TbUser>();

            if (string.IsNullOrWhiteSpace(uid) || string.IsNullOrWhiteSpace(pwd))
            {
                result.Message = "请输入用户名和密码";
                return result;
            }

            // SingleOrDefault throws if more than one row has this username.
            TbUser user = DB.TbUser.SingleOrDefault(w => w.Username == uid);

            if (user == null)
            {
                result.Message = "没有找到用户信息，请核对用户名是否正确";
                return result;
            }

            // With isCookie the caller passes the stored encoded value, so plain string equality
            // is used; otherwise PasswordUtil.CheckPassword tests the typed password against the
            // stored value.
            if (isCookie ? pwd != user.Password : !PasswordUtil.CheckPassword(user.Password, pwd))
            {
                result.Message = "密码错误，请核对，您是否按下了大写键？";
                return result;
            }

            // Checked after the password, so a blocked user who types a wrong password sees the
            // password message.
            if (!user.IsVerify)
            {
                result.Message = "此用户不允许登录";
                return result;
            }

            // These changes, and any ApiSig bound below, are committed together by the single
            // SaveChanges that follows.
            user.LastIP = MachineUtil.ClientIP;
            user.LastTime = DateTime.Now;

            Dictionary<string, string> cookies = CookieUtil.Get(WebConfig.CookieKey);

            string apisign = null;

            if (cookies.ContainsKey("_TEMP_APISIGN"))
            {
                apisign = cookies["_TEMP_APISIGN"];

                cookies.Remove("_TEMP_APISIGN");
            }

            // A pending third-party sign is bound only when the account has none yet; an existing
            // ApiSig is kept, but the pending key is removed from the cookie either way.
            if (string.IsNullOrWhiteSpace(user.ApiSig) && !string.IsNullOrWhiteSpace(apisign))
            {
                user.ApiSig = apisign;
            }

            DB.SaveChanges();

            // USERNAME and PASSWORD are replaced on every successful sign-in, so a later
            // cookie-based Login always sees the current encoded password.
            if (cookies.ContainsKey("USERNAME"))
            {
                cookies.Remove("USERNAME");
            }

            if (cookies.ContainsKey("PASSWORD"))
            {
                cookies.Remove("PASSWORD");
            }

            cookies.Add("USERNAME", uid);
            cookies.Add("PASSWORD", user.Password);

            CookieUtil.Set(WebConfig.CookieKey, cookies);

            result.ResultModel = user;
            result.Message = string.Format("欢迎您：{0}", result.ResultModel.Nickname);
            result.IsSuccess = true;
            return result;
        }

        /// <summary>
        /// 第三方登录
        /// </summary>
        /// <param name="apisign">第三方标识</param>
        public BLLResult<TbUser> Login(string apisign)
        {
            // Third-party sign-in by the external identifier stored in ApiSig.
            BLLResult<TbUser> result = new BLLResult<TbUser>();

            if (string.IsNullOrWhiteSpace(apisign))
            {
                result.Message = "没有设置第三方登录结构";
                return result;
            }

            // SingleOrDefault throws if two accounts carry the same ApiSig.
            TbUser user = DB.TbUser.SingleOrDefault(w => w.ApiSig == apisign);

            if (user == null)
            {
                result.Message = "没有找到用户信息，您可能需要绑定一个已有帐号";

                // Remembers the unmatched sign so that a following Register or password Login can
                // attach it to an account.
                CookieUtil.Set(WebConfig.CookieKey, new Dictionary<string, string>() { { "_TEMP_APISIGN", apisign } });

                return result;
            }

            if (!user.IsVerify)
            {
                result.Message = "此用户不允许登录";
                return result;
            }

            user.LastIP = MachineUtil.ClientIP;
            user.LastTime = DateTime.Now;

            if (string.IsNullOrWhiteSpace(user.ApiSig) && !string.IsNullOrWhiteSpace(apisign))
            {
                user.ApiSig = apisign;
            }

            DB.SaveChanges();

            // Only APISIGN is written here; no USERNAME or PASSWORD entries are set by this path.
            CookieUtil.Set(WebConfig.CookieKey, new Dictionary<string, string>() { { "APISIGN", apisign } });

            result.ResultModel = user;
            result.Message = string.Format("欢迎您：{0}", result.ResultModel.Nickname);
            result.IsSuccess = true;
            return result;
        }

        /// <summary>
        /// 重置用户密码
        /// </summary>
        public BLLResult<TbUser> ResetPassword(string username, string email)
        {
            // Replaces the password with a random one and mails it, once username and email
            // identify the same account.
            BLLResult<TbUser> result = new BLLResult<TbUser>();

            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(email))
            {
                result.Message = "没有设置用户名与电子邮件地址";
                return result;
            }

            if (!VerifyUtil.IsEmail(email))
            {
                result.Message = "不是正确的电子邮件地址";
                return result;
            }

            // Both values must match one row; a correct username with another account's email is
            // reported as not found.
            TbUser user = DB.TbUser.SingleOrDefault(w => w.Username == username && w.Email == email);

            if (user == null)
            {
                result.Message = "没有找到用户名或邮件地址和用户名不匹配";
                return result;
            }

            // The new password is eight characters produced by SerialUtil.GetRandom.
            string password = SerialUtil.GetRandom(8);

            string mailContent = string.Format("尊敬的用户：{0}，您的新密码为【{1}】，请立即登录并修改密码。", user.Nickname, password);

            MailUtil mailUtil = new MailUtil(Cfg.GetString(SettingConfigValue.MailServerHost), Cfg.GetInt(SettingConfigValue.MailServerPort), Cfg.GetString(SettingConfigValue.MailServerUid), Cfg.GetString(SettingConfigValue.MailServerPwd));

            // The mail goes out before the password is changed, so if Send throws the stored
            // password stays as it was.
            mailUtil.Send(Cfg.GetString(SettingConfigValue.MailServerFrom), user.Email, string.Format("[{0}] 您的新密码", Cfg.GetString(SettingConfigValue.Name)), mailContent, false);

            // Only the encoded form is stored; the plain value exists only in the mail body.
            user.Password = PasswordUtil.Encode(password);

            DB.SaveChanges();

            result.Message = "您已成功找回了密码，请留意您的邮箱";
            result.IsSuccess = true;
            result.ResultModel = user;

            return result;
        }

        /// <summary>
        /// 修改用户资料
        /// </summary>
        public BLLResult<TbUser> UpdateUserInfo(Guid guid, string nick, string idcard, string mobile, string realname, HttpPostedFileBase imageFile)
        {
            // Updates profile fields and, optionally, the face image; nothing is saved unless
            // every step succeeds.
            BLLResult<TbUser> result = new BLLResult<TbUser>();

            TbUser user = DB.TbUser.SingleOrDefault(w => w.Guid == guid);

            if (user == null)
            {
                result.Message = "没有找到用户信息";
                return result;
            }

            // Only the nickname is required; idcard, mobile and realname are assigned as given, so
            // a null or blank value overwrites the stored one.
            if (string.IsNullOrWhiteSpace(nick))
            {
                result.Message = "昵称不可为空";
                return result;
            }

            // The caller's own row is excluded, so saving an unchanged nickname passes.
            if (DB.TbUser.Count(w => w.Nickname == nick && w.Guid != guid) > 0)
            {
                result.Message = "您输入的昵称已经被占用";
                return result;
            }

            // These assignments are committed only by the SaveChanges at the end; an upload
            // failure returns before it.
            user.Nickname = nick;
            user.IDCard = idcard;
            user.Mobile = mobile;
            user.RealName = realname;

            if (imageFile != null && imageFile.ContentLength > 0)
            {
                // Faces live under Content/Faces below the application root; the folder is created
                // on first use.
                string filepath = VirtualPathUtility.AppendTrailingSlash(HttpContext.Current.Request.ApplicationPath) + "Content/Faces";

                if (!Directory.Exists(HttpContext.Current.Server.MapPath(filepath)))
                {
                    Directory.CreateDirectory(HttpContext.Current.Server.MapPath(filepath));
                }

                // The file is named after the user Guid plus the uploaded extension, e.g.
                // photo.png becomes Content/Faces/{guid}.png, so uploads with the same extension
                // reuse one path.
                filepath += "/" + user.Guid + Path.GetExtension(imageFile.FileName);

                // Accepted extensions are JPG, GIF and PNG and the size must lie between 1024 and
                // 102400 bytes.
                var upRes = new UploadUtil { Exts = new string[] { ".JPG", ".GIF", ".PNG" }, MinLen = 1024, MaxLen = 1024 * 100, SaveServerPath = filepath }.UploadHttpPostedFile(imageFile, false);

                if (upRes.IsSuccess)
                {
                    // The old file is deleted only when its path differs, e.g. an old .gif
                    // replaced by a .png; the same path means the file was just overwritten.
                    if (!string.IsNullOrWhiteSpace(user.FileFace) && user.FileFace != upRes.ServerFilePath)
                    {
                        if (File.Exists(HttpContext.Current.Server.MapPath(user.FileFace)))
                        {
                            File.Delete(HttpContext.Current.Server.MapPath(user.FileFace));
                        }
                    }
                    user.FileFace = upRes.ServerFilePath;
                }
                else
                {
                    result.Message = upRes.Message;
                    return result;
                }
            }

            DB.SaveChanges();

            result.Message = string.Format("用户 {0} 的资料已修改", user.Username);
            result.ResultModel = user;
            result.IsSuccess = true;

            return result;
        }

        /// <summary>
        /// 修改用户开关（是否允许发言/是否已通过安全认证/是否为管理员）
        /// </summary>
        public BLLResult<TbUser> UpdateUserSwitch(Guid guid, bool? isadmin, bool? isverify, bool? isauthen)
        {
            // Each flag is changed only when a value is passed; null leaves it as it is, so one
            // call can set any subset of the three.
            BLLResult<TbUser> result = new BLLResult<TbUser>();

            TbUser user = DB.TbUser.SingleOrDefault(w => w.Guid == guid);

            if (user == null)
            {
                result.Message = "没有找到用户信息";
                return result;
            }

            if (isadmin != null)
            {
                user.IsAdmin = isadmin ?? false;
            }

            if (isverify != null)
            {
                user.IsVerify = isverify ?? false;
            }

            if (isauthen != null)
            {
                user.IsAuthen = isauthen ?? false;
            }

            DB.SaveChanges();

            result.Message = string.Format("用户 {0} 的开关状态已设置", user.Username);
            result.ResultModel = user;
            result.IsSuccess = true;
            return result;
        }

        /// <summary>
        /// 修改用户密码
        /// </summary>
        public BLLResult<TbUser> UpdateUserPassword(Guid guid, string oldpwd, string pwd, string chkpwd)
        {
            // Checks run in order: account exists, all three inputs given, old password correct,
            // confirmation matches.
            BLLResult<TbUser> result = new BLLResult<TbUser>();

            TbUser user = DB.TbUser.SingleOrDefault(w => w.Guid == guid);

            if (user == null)
            {
                result.Message = "没有找到用户信息";
                return result;
            }

            if (string.IsNullOrWhiteSpace(oldpwd) || string.IsNullOrWhiteSpace(pwd) || string.IsNullOrWhiteSpace(chkpwd))
            {
                result.Message = "请输入旧密码、新密码以及验证新密码";
                return result;
            }

            if (!PasswordUtil.CheckPassword(user.Password, oldpwd))
            {
                result.Message = "输入的旧密码不正确";
                return result;
            }

            // pwd is already non-blank at this point, so in practice this rejects a confirmation
            // that differs.
            if (string.IsNullOrWhiteSpace(pwd) || pwd != chkpwd)
            {
                result.Message = "没有输入新的密码或者两次密码输入不匹配";
                return result;
            }

            user.Password = PasswordUtil.Encode(pwd);

            DB.SaveChanges();

            result.Message = string.Format("用户 {0} 的密码已成功修改", user.Username);
            result.ResultModel = user;
            result.IsSuccess = true;
            return result;
        }

        /// <summary>
        /// 删除用户
        /// </summary>
        public BLLResult<TbUser> DeleteUser(Guid guid)
        {
            // Removes the user's topics through a separate BLLMessage instance, disposed by the
            // using block, before removing the user row.
            BLLResult<TbUser> result = new BLLResult<TbUser>();

            TbUser user = DB.TbUser.SingleOrDefault(w => w.Guid == guid);

            if (user == null)
            {
                result.Message = "没有找到用户信息";
                return result;
            }

            using (BLLMessage bllMsg = new BLLMessage())
            {
                bllMsg.DeleteTopic(null, user.Guid);
            }

            DB.TbUser.Remove(user);

            DB.SaveChanges();

            result.Message = string.Format("用户 {0} 已成功删除", user.Username);
            result.ResultModel = user;
            result.IsSuccess = true;

            return result;
        }

        /// <summary>
        /// 用户收入增加
        /// </summary>
        public BLLResult<TbUser> UpdateUserGoldsOrPoints(Guid guid, decimal? gold, int? point)
        {
            // Adds the given amounts to the balances; null leaves a balance untouched and a
            // negative value lowers it.
            BLLResult<TbUser> result = new BLLResult<TbUser>();

            var user = DB.TbUser.SingleOrDefault(w => w.Guid == guid);

            if (user == null)
            {
                result.Message = "没有找到用户信息";
                return result;
            }

            if (gold != null)
            {
                user.Golds += gold ?? 0;
            }

            if (point != null)
            {
                user.Points += point ?? 0;

                #region //用户所处的等级
                var level = DB.TbLevel.Where(w => w.PointsLine <= user.Points).OrderByDescending(w => w.PointsLine).FirstOrDefault();

                if (level != null)
                {
                    user.LevelKey = level.Key;
                    user.LevelName = level.Name;
                }
                #endregion
            }

            DB.SaveChanges();

            result.Message = string.Format("用户 {0} 的收入已成功更新", user.Username);
            result.ResultModel = user;
            result.IsSuccess = true;
            return result;
        }

        /// <summary>
        /// 获取用户（根据 UID）
        /// </summary>
        public BLLResult<TbUser> GetUser(Guid guid)
        {
            // On a miss ResultModel stays null and IsSuccess is not set.
            BLLResult<TbUser> result = new BLLResult<TbUser>();

            result.ResultModel = DB.TbUser.SingleOrDefault(w => w.Guid == guid);

            if (result.ResultModel == null)
            {
                result.Message = "用户未找到";
                return result;
            }

            result.IsSuccess = true;
            result.Message = "用户已找到";
            return result;
        }

        /// <summary>
        /// 获取用户（根据 APISign）
        /// </summary>
        public BLLResult<TbUser> GetUserOfApiSign(string apisign)
        {
            BLLResult<TbUser> result = new BLLResult<TbUser>();

            result.ResultModel = DB.TbUser.SingleOrDefault(w => w.ApiSig == apisign);

            if (result.ResultModel == null)
            {
                result.Message = "用户未找到";
                return result;
            }

            result.IsSuccess = true;
            result.Message = "用户已找到";
            return result;
        }

        /// <summary>
        /// 获取用户（根据 Username）
        /// </summary>
        public BLLResult<TbUser> GetUserOfUsername(string username)
        {
            BLLResult<TbUser> result = new BLLResult<TbUser>();

            result.ResultModel = DB.TbUser.SingleOrDefault(w => w.Username == username);

            if (result.ResultModel == null)
            {
                result.Message = "用户未找到";
                return result;
            }

            result.IsSuccess = true;
            result.Message = "用户已找到";
            return result;
        }

        /// <summary>
        /// 查询用户列表
        /// </summary>
        public BLLResult<List<TbUser>> SelectUser(string key, bool? isAdmin, bool? isVerify, int pageSize, int pageCurr)
        {
            // Filters are combined with AND; key must equal the username or nickname exactly, not
            // partially.
            BLLResult<List<TbUser>> result = new BLLResult<List<TbUser>>();

            IQueryable<TbUser> dbSet = DB.TbUser.AsQueryable();

            if (!string.IsNullOrWhiteSpace(key))
            {
                dbSet = dbSet.Where(w => w.Username == key || w.Nickname == key);
            }

            if (isAdmin != null)
            {
                dbSet = dbSet.Where(w => w.IsAdmin == isAdmin);
            }

            if (isVerify != null)
            {
                dbSet = dbSet.Where(w => w.IsVerify == isVerify);
            }

            // Ordering before Skip and Take gives stable pages, most recently active first.
            dbSet = dbSet.OrderByDescending(w => w.LastTime);

            // ListNumber is the total match count before paging, for building page links.
            result.ListNumber = dbSet.Count();

            // pageCurr counts from 1: pageSize 20 with pageCurr 3 skips 40 rows and takes the next
            // 20.
            result.ResultModel = dbSet.Skip((pageCurr - 1) * pageSize).Take(pageSize).ToList();
            result.IsSuccess = true;

            return result;
        }

        /// <summary>
        /// 查询用户统计数量
        /// </summary>
        public BLLResult<int> CountUser()
        {
            // Counts every user row, with no filter.
            return new BLLResult<int>()
            {
                IsSuccess = true,
                ResultModel = DB.TbUser.Count()
            };
        }

        /// <summary>
        /// 查询未读（消息/留言/赞气）列表，根据某指定用户
        /// </summary>
        public BLLResult<List<TbRemind>> SelectRemind(Guid userGuid, int pageSize, int pageCurr)
        {
            BLLResult<List<TbRemind>> result = new BLLResult<List<TbRemind>>();

            // Sorting IsNew descending puts unread reminders first, each group newest first.
            var dbSet = DB.TbRemind.Where(w => w.ToUserGuid == userGuid).OrderByDescending(w => w.IsNew).ThenByDescending(w => w.PostTime);

            result.ListNumber = dbSet.Count();
            result.ResultModel = dbSet.Skip((pageCurr - 1) * pageSize).Take(pageSize).ToList();
            result.IsSuccess = true;
            return result;
        }

        /// <summary>
        /// 将未读（消息/留言/赞气）设为已读
        /// </summary>
        public BLLResult<TbRemind> RemindReaded(Guid userGuid, Guid guid)
        {
            BLLResult<TbRemind> result = new BLLResult<TbRemind>();

            TbUser user = DB.TbUser.SingleOrDefault(w => w.Guid == userGuid);

            if (user == null)
            {
                result.Message = "没有找到用户信息";
                return result;
            }

            // The reminder must also belong to this user, so one user cannot mark another user's
            // reminder as read.
            TbRemind remind = DB.TbRemind.SingleOrDefault(w => w.Guid == guid && w.ToUserGuid == user.Guid);

            if (remind == null)
            {
                result.Message = "没有找到提醒";
                return result;
            }

            remind.IsNew = false;

            DB.SaveChanges();

            result.IsSuccess = true;
            result.ResultModel = remind;
            result.Message = "已将提醒设为已读";
            return result;
        }

        /// <summary>
        /// 将删除（消息/留言/赞气）记录
        /// </summary>
        public BLLResult<TbRemind> DeleteRemind(Guid userGuid, Guid guid)
        {
            BLLResult<TbRemind> result = new BLLResult<TbRemind>();

            TbUser user = DB.TbUser.SingleOrDefault(w => w.Guid == userGuid);

            if (user == null)
            {
                result.Message = "没有找到用户信息";
                return result;
            }

            // As in RemindReaded, the ToUserGuid condition restricts deletion to the user's own
            // reminders.
            TbRemind remind = DB.TbRemind.SingleOrDefault(w => w.Guid == guid && w.ToUserGuid == user.Guid);

            if (remind == null)
            {
                result.Message = "没有找到提醒";
                return result;
            }

            DB.TbRemind.Remove(remind);

            DB.SaveChanges();

            result.IsSuccess = true;
            result.ResultModel = remind;
            result.Message = "已将删除提醒记录";
            return result;
        }

        /// <summary>
        /// 查询用户收藏列表，根据某指定用户
        /// </summary>
        public BLLResult<List<TbTopic>> SelectUserFavTopic(Guid userGuid, bool? isVerify, int pageSize, int pageCurr)
        {
            // Favourite topic Guids are loaded into memory first and then used in Contains; a user
            // with no favourites yields an empty page, and the user's existence is not checked.
            var msgGuids = new List<Guid>();

            DB.TbFav.Where(w => w.UserGuid == userGuid).ToList().ForEach(item => { msgGuids.Add(item.TopicGuid); });

            BLLResult<List<TbTopic>> result = new BLLResult<List<TbTopic>>();

            IQueryable<TbTopic> dbSet = DB.TbTopic.Where(w => msgGuids.Contains(w.Guid));

            if (isVerify != null)
            {
                dbSet = dbSet.Where(w => w.IsVerify == isVerify);
            }

            dbSet = dbSet.OrderByDescending(w => w.ReplyTime);

            // ListNumber counts all matching favourites before paging; paging works as in
            // SelectUser.
            result.ListNumber = dbSet.Count();

            result.ResultModel = dbSet.Skip((pageCurr - 1) * pageSize).Take(pageSize).ToList();
            result.IsSuccess = true;
            return result;
        }

        /// <summary>
        /// 添加用户收藏（根据 主题GUID 和 用户GUID）
        /// </summary>
        public BLLResult<TbTopic> UpdateUserFav(Guid userGuid, Guid guid)
        {
            BLLResult<TbTopic> result = new BLLResult<TbTopic>();

            var user = DB.TbUser.SingleOrDefault(w => w.Guid == userGuid);

            if (user == null)
            {
                result.Message = "用户不存在";
                return result;
            }

            var topic = DB.TbTopic.SingleOrDefault(w => w.Guid == guid);

            if (topic == null)
            {
                result.Message = "信息不存在";
                return result;
            }

            // A user can favour a topic only once; the duplicate branch saves nothing and leaves
            // IsSuccess unset.
            if (DB.TbFav.Where(w => w.UserGuid == user.Guid && w.TopicGuid == guid).Count() == 0)
            {
                DB.TbFav.Add(new TbFav { Guid = Guid.NewGuid(), FavTime = DateTime.Now, TopicGuid = topic.Guid, UserGuid = user.Guid });

                // Saved before recounting because the Count query runs against the database and
                // must see the new row.
                DB.SaveChanges();

                user.FavCount = DB.TbFav.Where(w => w.UserGuid == user.Guid).Count();

                DB.SaveChanges();

                result.IsSuccess = true;
                result.Message = "添加收藏成功";
            }
            else
            {
                result.Message = "此篇信息已收藏过了";
            }

            return result;
        }

        /// <summary>
        /// 删除用户收藏（根据 主题GUID 和 用户GUID）
        /// </summary>
        public BLLResult<TbTopic> DeleteUserFav(Guid userGuid, Guid guid)
        {
            BLLResult<TbTopic> result = new BLLResult<TbTopic>();

            var user = DB.TbUser.SingleOrDefault(w => w.Guid == userGuid);

            if (user == null)
            {
                result.Message = "用户不存在";
                return result;
            }

            // SingleOrDefault relies on UpdateUserFav keeping at most one favourite per user and
            // topic.
            var fav = DB.TbFav.SingleOrDefault(w => w.UserGuid == user.Guid && w.TopicGuid == guid);

            if (fav == null)
            {
                result.Message = "收藏不存在";
                return result;
            }

            DB.TbFav.Remove(fav);

            DB.SaveChanges();

            // FavCount is recounted from the table after the removal is saved rather than
            // decremented, so it matches the stored rows.
            user.FavCount = DB.TbFav.Where(w => w.UserGuid == user.Guid).Count();

            DB.SaveChanges();

            result.IsSuccess = true;

            result.Message = "删除收藏成功";

            return result;
        }
    }
}
