/*
 * Implements the forum's topic and review logic on the DB context inherited from _BLLBase: paged
 * searches, posting, editing, deletion with cleanup of uploaded files, toggling verification,
 * moving topics between classes and paid reading. Every public method returns a BLLResult.
 * IsSuccess is set to true only on a success path, and every rejection sets only Message. Posting
 * and editing share a sequence: measure length on the HTML-stripped text, match system tags, scan
 * filter words, take the last uploaded image, and create @-mention reminders. Counters are
 * recounted from the database rather than incremented. Topic deletion always goes through the
 * private query-based DeleteTopic, which InsertTopic also calls when it prunes old topics.
 */
using CaldaBex.Data;
using CaldaBex.Common;
using CaldaBex.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data.Entity;
using System.IO;
using System.Web;

namespace CaldaBex.BLL
{
    /// <summary>
    /// 信息业务逻辑
    /// </summary>
    public class BLLMessage : _BLLBase
    {
        /// <summary>
        /// 上传文件根路径
        /// </summary>
        private string _uploadsRootPath = VirtualPathUtility.AppendTrailingSlash(HttpContext.Current.Request.ApplicationPath) + "Content/Uploads/";

        /// <summary>
        /// 匹配正文中文件地址的正则表达式
        /// </summary>
        private string _localFilesMatch = "(?:(?!src).)*src=(['\"]?)(?<path>.*?)/(?<name>[^/\\s'\"]*)\\1";

        /// <summary>
        /// 文件地址是否指向上传文件夹之内的文件
        /// </summary>
        /// <param name="fUrl">文件地址</param>
        /// <returns>在上传文件夹之内时为 true</returns>
        private bool IsUploadsFile(string fUrl)
        {
            // Maps both the uploads root and the given URL to absolute physical paths. The root is
            // forced to end in exactly one separator, so a sibling folder such as "Uploads2" does
            // not count as inside it. GetFullPath also resolves ".." segments before the prefix is
            // compared, ignoring case. Because the field initializer reads
            // HttpContext.Current.Request, this class can only be built during an HTTP request.
            string root = Path.GetFullPath(HttpContext.Current.Server.MapPath(_uploadsRootPath)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // A null or empty URL returns false before MapPath is called on it, although the root
            // is still mapped first.
            return !string.IsNullOrEmpty(fUrl) && Path.GetFullPath(HttpContext.Current.Server.MapPath(fUrl)).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        #region == 查询 ================================================

        /// <summary>
        /// 查询主题信息
        /// </summary>
        /// <param name="classGuid">类别编号</param>
        /// <param name="userGuid">用户编号</param>
        /// <param name="isVerify">是否已通过审核</param>
        /// <param name="key">关键词</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageCurr">当前页（如为小于1的数字自动变为1）</param>
        /// <param name="orderMode">排序模式</param>
        /// <returns>主题信息列表</returns>
        public BLLResult<List<TbTopic>> SelectTopic(Guid? classGuid, Guid? userGuid, bool? isVerify, string key,
            int pageSize, int pageCurr, OrderMode orderMode)
        {
            // Page numbers are 1-based. For example, pageSize 20 and pageCurr 3 skip 40 rows and
            // take 20, while pageCurr 0 or -5 becomes the first page.
            if (pageCurr < 1) { pageCurr = 1; }

            BLLResult<List<TbTopic>> result = new BLLResult<List<TbTopic>>();

            // The query is only composed here and runs at the Count and ToList calls below.
            var q = DB.TbTopic.AsQueryable();

            if (!string.IsNullOrWhiteSpace(key))
            {
                // Contains on the queryable becomes a substring match on the title in the
                // database.
                q = q.Where(w => w.Topic.Contains(key));

                //如果关键词不是常用的分词，则计入搜索热点
                if (!(
                    key.Contains(' ') || key.Contains('\'') || key.Contains('@') || key.Contains('`') || key.Contains('~') || key.Contains('"') || key.Contains('$') || key.Contains('%')
                    || key.Contains('^') || key.Contains('&') || key.Contains('*') || key.Contains('(') || key.Contains(')') || key.Contains('+') || key.Contains('=')
                    || key.Contains('|') || key.Contains('\\') || key.Contains('/') || key.Contains('{') || key.Contains('}') || key.Contains('[') || key.Contains(']')
                    || key.Contains(':') || key.Contains(';') || key.Contains('<') || key.Contains(',') || key.Contains('>')  || key.Contains('?')
                    ))
                {
                    // SingleOrDefault throws if more than one tag already has this exact name.
                    var tag = DB.TbTag.SingleOrDefault(w => w.Name == key);

                    if (tag == null)
                    {
                        // At this point q holds only the keyword filter, because the class, verify
                        // and user filters are added later. PostCount is therefore the number of
                        // all topics whose title contains the key.
                        DB.TbTag.Add(new TbTag() 
                        {
                            Guid = Guid.NewGuid(),
                            Name = key,
                            PostCount = q.Count()
                        });
                    }
                    else
                    {
                        tag.PostCount = q.Count();
                    }

                    // The tag insert or update is committed here, so a search with a plain keyword
                    // also writes to the database.
                    DB.SaveChanges();
                }
            }

            // Each non-null filter narrows the query further, so the conditions combine with AND,
            // and null means "any".
            if (classGuid != null) { q = q.Where(w => w.ClassGuid == classGuid); }

            if (isVerify != null) { q = q.Where(w => w.IsVerify == isVerify); }

            if (userGuid != null) { q = q.Where(w => w.UserGuid == userGuid); }

            // Last sorts by the latest reply time, New by newest post first and Old by oldest post
            // first.
            switch (orderMode)
            {
                case OrderMode.Last: q = q.OrderByDescending(w => w.ReplyTime); break;
                case OrderMode.New: q = q.OrderByDescending(w => w.PostTime); break;
                case OrderMode.Old: q = q.OrderBy(w => w.PostTime); break;
            }

            // ListNumber is the total match count before paging, which lets the caller compute
            // page counts. For example, 45 matches with pageSize 20 gives three pages.
            result.ListNumber = q.Count();
            result.ResultModel = q.Skip((pageCurr - 1) * pageSize).Take(pageSize).ToList();
            result.IsSuccess = true;

            return result;
        }

        /// <summary>
        /// 查询评论信息
        /// </summary>
        /// <param name="topicGuid">主题编号</param>
        /// <param name="userGuid">用户编号</param>
        /// <param name="isVerify">是否已通过审核</param>
        /// <param name="key">关键词</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageCurr">当前页（如为小于1的数字自动变为1）</param>
        /// <param name="orderMode">排序模式</param>
        /// <returns>评论信息列表</returns>
        public BLLResult<List<TbReview>> SelectReview(Guid? topicGuid, Guid? userGuid, bool? isVerify, string key,
            int pageSize, int pageCurr, OrderMode orderMode)
        {
            // Same 1-based paging as SelectTopic. For example, pageSize 10 and pageCurr 2 skip 10
            // reviews.
            if (pageCurr < 1) { pageCurr = 1; }

            BLLResult<List<TbReview>> result = new BLLResult<List<TbReview>>();

            var q = DB.TbReview.AsQueryable();

            // Keyword, verify, topic and user filters combine with AND, and a null argument leaves
            // that column unfiltered.
            if (!string.IsNullOrWhiteSpace(key)) { q = q.Where(w => w.Content.Contains(key)); }

            if (isVerify != null) { q = q.Where(w => w.IsVerify == isVerify); }

            if (topicGuid != null) { q = q.Where(w => w.TopicGuid == topicGuid); }

            if (userGuid != null) { q = q.Where(w => w.UserGuid == userGuid); }

            switch (orderMode)
            {
                //评论类别没有更新时间
                case OrderMode.Last: q = q.OrderByDescending(w => w.PostTime); break;
                case OrderMode.New: q = q.OrderByDescending(w => w.PostTime); break;
                case OrderMode.Old: q = q.OrderBy(w => w.PostTime); break;
            }

            // ListNumber holds the filtered total before Skip and Take are applied.
            result.ListNumber = q.Count();
            result.ResultModel = q.Skip((pageCurr - 1) * pageSize).Take(pageSize).ToList();
            result.IsSuccess = true;

            return result;
        }

        /// <summary>
        /// 【管理员】查询购买记录
        /// </summary>
        /// <param name="msgGuid">信息编号</param>
        /// <returns>购买记录列表</returns>
        public BLLResult<List<TbBuyRecord>> SelectBuyRecord(Guid? msgGuid)
        {
            BLLResult<List<TbBuyRecord>> result = new BLLResult<List<TbBuyRecord>>();

            var q = DB.TbBuyRecord.AsQueryable();

            // A null msgGuid returns purchase records for every topic.
            if (msgGuid != null) { q = q.Where(w => w.TopicGuid == msgGuid); }

            // Records come oldest purchase first and are not paged, so ListNumber equals the list
            // length.
            q = q.OrderBy(w => w.BuyTime);

            result.ListNumber = q.Count();
            result.ResultModel = q.ToList();
            result.IsSuccess = true;

            return result;
        }

        #endregion

        #region == 新增 ================================================

        /// <summary>
        /// 发表主题
        /// </summary>
        /// <param name="classGuid">类别编号</param>
        /// <param name="topic">主题</param>
        /// <param name="content">主题内容</param>
        /// <param name="goldsPrice">阅读付费金币</param>
        /// <param name="pointsPrice">阅读付费积分</param>
        /// <param name="userGuid">发表者编号</param>
        /// <returns>业务逻辑结果</returns>
        public BLLResult<TbTopic> InsertTopic(Guid classGuid, string topic, string content, decimal goldsPrice, int pointsPrice, Guid userGuid)
        {
            //已审核主题数量超出上限时，先清理最早一条无人回复且非官方的主题，释放数据库空间
            if (DB.TbTopic.Count(w => w.IsVerify == true) > 7658)
            {
                // Picks the oldest topic that has no replies and is outside the class whose Local
                // is "official". When none qualifies, no pruning happens and posting continues.
                TbTopic topicDel = DB.TbTopic.OrderBy(w => w.PostTime).FirstOrDefault(w => w.TbClass.Local != "official" && w.ReplyCount == 0);
                if (topicDel != null)
                {
                    try
                    {
                        // The shared delete removes the topic with its reviews, files, purchase
                        // records and favourites, and calls SaveChanges itself.
                        DeleteTopic(topicDel.Guid, null);
                    }
                    catch (Exception ex)
                    {
                        // A failure in pruning is written to a text file named after the current
                        // day at the site root and then swallowed, so the new topic is still
                        // posted.
                        LogUtilConfig cfg = new LogUtilConfig() { Mode = LogUtilMode.File, LogSwitch = true, FilePath = HttpContext.Current.Server.MapPath("/" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt") };
                        LogUtil log = new LogUtil(cfg);

                        log.Write(ex.ToString());
                    }
                }
            }

            BLLResult<TbTopic> result = new BLLResult<TbTopic>();

            //检索主题类别
            TbClass cls = DB.TbClass.SingleOrDefault(w => w.Guid == classGuid);

            //检索用户主体
            TbUser usr = DB.TbUser.SingleOrDefault(w => w.Guid == userGuid);

            // The user is checked first, so a missing user gets the login message even when the
            // class is also invalid.
            if (usr == null)
            {
                result.Message = "未登录或用户不存在";
                return result;
            }
            // Posting needs an existing class, and either an admin user or a class that allows
            // user posts.
            if (cls == null || !(usr.IsAdmin || cls.IsUserPost))
            {
                result.Message = "类别不存在或目前不允许用户级发布，请选择一个正确的类别";
                return result;
            }

            //检索主题内容字数下限
            int cMinl = Cfg.GetInt(SettingConfigValue.TopicContentMinLength);

            //清理内容HTML代码获取文本
            string contentTxt = FormatUtil.ClearHtml(content);

            // Length is measured on the text left after HTML is removed, so markup or image tags
            // alone cannot meet the minimum.
            if (string.IsNullOrWhiteSpace(contentTxt) || contentTxt.Length < cMinl)
            {
                result.Message = string.Format("请输入主题内容，且内容长度必须大于（{0}）", cMinl);
                return result;
            }

            //检索主题字数下限
            int tMinl = Cfg.GetInt(SettingConfigValue.TopicMinLength);
            //标题最大长度
            int tMaxl = 100;

            // A blank title is taken from the body text and cut to 100 characters. For example,
            // 150 characters of text give a title of the first 100.
            if (string.IsNullOrWhiteSpace(topic))
            {
                if (contentTxt.Length > tMaxl)
                {
                    topic = contentTxt.Substring(0, tMaxl);
                }
                else
                {
                    topic = contentTxt;
                }
            }

            // A derived title still has to pass the bounds. Body text shorter than the configured
            // title minimum is rejected here even after it passed the content check.
            if (string.IsNullOrWhiteSpace(topic) || topic.Length < tMinl || topic.Length > tMaxl)
            {
                result.Message = string.Format("请输入标题，且标题长度必须在 {0} - {1} 之间", tMinl, tMaxl);
                return result;
            }

            //补充提交的数据
            TbTopic msg = new TbTopic()
            {
                Guid = Guid.NewGuid(),
                ClassGuid = cls.Guid,
                Topic = topic,
                Content = content,
                //如果可以审核，则marks为True发表后隐藏，等待审核。
                IsVerify = Cfg.GetBool(SettingConfigValue.TopicVerify),
                PostIP = MachineUtil.ClientIP,
                PostTime = DateTime.Now,
                ReplyTime = DateTime.Now,
                UserGuid = usr.Guid,
                GoldsPrice = goldsPrice,
                PointsPrice = pointsPrice
            };

            //基准Tag库
            var baseTags = DictInvoke.TagsDic.Where(w => w.ClassGuid == cls.Guid && w.IsSys);

            //Tag标签
            List<string> tags = new List<string>();
            // Counts the tags added so far, so the loop can stop at the limit.
            int i = 0;

            // Only system tags of this topic's class are candidates. A tag matches when its name
            // appears anywhere in the title or the raw HTML content.
            foreach (var item in baseTags)
            {
                if (msg.Topic.Contains(item.Name) || msg.Content.Contains(item.Name))
                {
                    tags.Add(item.Name);
                    i++;

                    //最多10个
                    if (i >= 10)
                    {
                        break;
                    }
                }
            }
            // Tags are stored as one comma-separated string in the order they matched, or as an
            // empty string when none matched.
            msg.Tags = string.Join(",", tags);

            //检查字词回避功能
            string filterMsg = null;
            // Only the first matching filter word has its LastTime stamped, because the loop
            // breaks on the first hit.
            foreach (var item in DB.TbFilter.ToList())
            {
                if (msg.Content.Contains(item.Text))
                {
                    //更新最后命中时间
                    item.LastTime = DateTime.Now;

                    // A filter hit sets IsVerify to false whatever the TopicVerify setting gave
                    // above.
                    msg.IsVerify = false;
                    filterMsg = "，但由于您的内容包含特殊词汇，您的信息将被转入审核区，待管理员审核之后便可显示。";

                    break;
                }
            }

            //提取内容中的图片文件
            foreach (Match match in Regex.Matches(msg.Content, _localFilesMatch, RegexOptions.IgnoreCase))
            {
                // The pattern captures an optional opening quote after "src=", then splits the URL
                // at its last slash before the matching closing quote. For example,
                // src="/Content/Uploads/a.png" gives path "/Content/Uploads" and name "a.png".
                string fPath = match.Groups["path"].Value;
                string fName = match.Groups["name"].Value;

                string fUrl = fPath + "/" + fName;

                // The prefix test ignores case and uses the current culture. When several uploaded
                // images appear, the last one in the content becomes FileImage.
                if (fUrl.StartsWith(_uploadsRootPath, true, null) && VerifyUtil.IsExtension(fUrl, ".JPG", ".JPEG", ".GIF", ".PNG", ".BMP"))
                {
                    msg.FileImage = fUrl;
                }
            }

            #region 检索主题正文提及的用户，并建立消息提示

            // SelectAt returns the mentioned names, which are then matched against both Username
            // and Nickname.
            List<string> atList = FormatUtil.SelectAt(content);

            if(atList.Count > 0)
            {
                List<Guid> remindedGuids = new List<Guid>();

                foreach(var atTxt in atList)
                {
                    // SingleOrDefault throws if one mention matches more than one user, for
                    // example one user's username and another user's nickname.
                    TbUser atUser = DB.TbUser.SingleOrDefault(w => w.Username == atTxt || w.Nickname == atTxt);
                    if(atUser != null)
                    {
                        // Mentioning the same user twice, or by both username and nickname, still
                        // creates only one reminder.
                        if (!remindedGuids.Contains(atUser.Guid))
                        {
                            DB.TbRemind.Add(new TbRemind()
                            {
                                Guid = Guid.NewGuid(),
                                IsNew = true,
                                Message = string.Format("用户 {0}（{1}） 在他的主题“{2}”里提到了你", usr.Nickname, usr.Username, msg.Topic),
                                PostTime = DateTime.Now,
                                ToUserGuid = atUser.Guid,
                                Url = Paths.Topic(msg.Guid)
                            });

                            remindedGuids.Add(atUser.Guid);
                        }
                    }
                }
            }

            #endregion

            #region 更新类统计信息

            // The new topic is not saved yet, so 1 is added to the stored count. For example, 12
            // saved topics give a TopicCount of 13.
            cls.TopicCount = DB.TbTopic.Count(w => w.ClassGuid == cls.Guid) + 1;
            // PostCount is always derived as topics plus replies and is not incremented on its
            // own.
            cls.PostCount = cls.TopicCount + cls.ReplyCount;

            #endregion

            #region 累加用户积分

            //积分升级处理
            int points = Cfg.GetInt(SettingConfigValue.TopicPostPoints);
            if(points != 0)
            {
                // A configured value of 0 skips both the point award and the level check.
                usr.Points += points;

                // Chooses the level with the highest threshold that the new total reaches. For
                // example, thresholds 0, 100 and 500 with 120 points give the level at 100.
                TbLevel lv = DB.TbLevel.Where(w => w.PointsLine <= usr.Points).OrderByDescending(w => w.PointsLine).FirstOrDefault();
                // A reminder is created only when the level really changes, and no level is
                // assigned when no threshold is reached.
                if(lv != null && (usr.LevelKey != lv.Key || usr.LevelName != lv.Name))
                {
                    usr.LevelKey = lv.Key;
                    usr.LevelName = lv.Name;

                    DB.TbRemind.Add(new TbRemind()
                    {
                        Guid = Guid.NewGuid(),
                        IsNew = true,
                        Message = string.Format("您的等级已变更为：{0}，请留意", usr.LevelName),
                        PostTime = DateTime.Now,
                        ToUserGuid = usr.Guid
                    });
                }
            }

            #endregion

            //发表新贴
            DB.TbTopic.Add(msg);
            // The topic is saved before the user's count is taken, so the recount below includes
            // it.
            DB.SaveChanges();

            //更新用户统计信息
            usr.TopicCount = DB.TbTopic.Count(w => w.UserGuid == usr.Guid);
            // A second save stores the recounted TopicCount.
            DB.SaveChanges();

            result.IsSuccess = true;
            result.ResultModel = msg;
            // When no filter word matched, filterMsg is null and formats as empty, which leaves
            // only the plain success text.
            result.Message = string.Format("成功发表了主题{0}", filterMsg);

            return result;
        }

        /// <summary>
        /// 发表评论
        /// </summary>
        /// <param name="topicGuid">主题编号</param>
        /// <param name="content">评论内容</param>
        /// <param name="userGuid">回复者编号</param>
        /// <returns>业务逻辑结果</returns>
        public BLLResult<TbReview> InsertReview(Guid topicGuid, string content, Guid userGuid)
        {
            BLLResult<TbReview> result = new BLLResult<TbReview>();

            //检索用户主体
            TbUser usr = DB.TbUser.SingleOrDefault(w => w.Guid == userGuid);
            // The user is checked before the topic, and the topic before its class's review
            // permission.
            if (usr == null)
            {
                result.Message = "未登录或用户不存在";
                return result;
            }

            //检索主题
            TbTopic topic = DB.TbTopic.SingleOrDefault(w => w.Guid == topicGuid);
            // The class is reached through the topic's navigation property, so a topic always has
            // a class to check.
            if (topic == null)
            {
                result.Message = "主题不存在，添加评论失败";
                return result;
            }
            else if (!topic.TbClass.IsPostReview)
            {
                result.Message = "该主题所在的类别不可添加评论，非常抱歉";
                return result;
            }

            //检索评论内容字数下限
            int rMinl = Cfg.GetInt(SettingConfigValue.ReplyContentMinLength);

            //清理内容HTML代码获取文本
            string contentTxt = FormatUtil.ClearHtml(content);

            // As with topics, only the HTML-stripped text counts toward the minimum reply length.
            if (string.IsNullOrWhiteSpace(contentTxt) || contentTxt.Length < rMinl)
            {
                result.Message = string.Format("请输入评论内容，且内容长度必须大于（{0}）", rMinl);
                return result;
            }

            //补充提交的数据
            TbReview tbReply = new TbReview()
            {
                Guid = Guid.NewGuid(),
                //如果可以审核，则marks为True发表后隐藏，等待审核。
                IsVerify = Cfg.GetBool(SettingConfigValue.ReplyVerify),
                Content = content,
                PostIP = MachineUtil.ClientIP,
                PostTime = DateTime.Now,
                UserGuid = usr.Guid,
                TopicGuid = topic.Guid
            };

            //检查字词回避功能
            string filterMsg = null;
            // The first matching filter word stamps LastTime, forces the review unverified and
            // ends the scan.
            foreach (var item in DB.TbFilter.ToList())
            {
                if (tbReply.Content.Contains(item.Text))
                {
                    //更新最后命中时间
                    item.LastTime = DateTime.Now;

                    tbReply.IsVerify = false;
                    filterMsg = "，但由于您的内容包含特殊词汇，您的信息将被转入审核区，待管理员审核之后便可显示。";

                    break;
                }
            }

            //更新统计信息
            topic.ReplyCount = DB.TbReview.Count(w => w.TopicGuid == topic.Guid) + 1;
            // The ReplyCount set just above counts the saved reviews plus this unsaved one.
            // ReplyTime is what OrderMode.Last sorts topics by.
            topic.ReplyTime = DateTime.Now;

            //消息提示
            if (topic.UserGuid != usr.Guid)
            {
                // The topic owner gets a reminder unless they are replying to their own topic.
                DB.TbRemind.Add(new TbRemind()
                {
                    Guid = Guid.NewGuid(),
                    IsNew = true,
                    Message = string.Format("您的主题“{0}”已被 {1}（{2}）评论了", topic.Topic, usr.Nickname, usr.Username),
                    PostTime = DateTime.Now,
                    ToUserGuid = topic.UserGuid,
                    Url = Paths.Topic(topic.Guid)
                });
            }

            #region 检索评论正文提及的用户，并建立消息提示

            // Mentions are resolved in the same way as in InsertTopic, with one reminder for each
            // distinct user.
            List<string> atList = FormatUtil.SelectAt(content);

            if (atList.Count > 0)
            {
                List<Guid> remindedGuids = new List<Guid>();

                foreach (var atTxt in atList)
                {
                    // SingleOrDefault throws if the mention matches more than one user.
                    TbUser atUser = DB.TbUser.SingleOrDefault(w => w.Username == atTxt || w.Nickname == atTxt);
                    if (atUser != null)
                    {
                        if (!remindedGuids.Contains(atUser.Guid))
                        {
                            DB.TbRemind.Add(new TbRemind()
                            {
                                Guid = Guid.NewGuid(),
                                IsNew = true,
                                Message = string.Format("用户 {0}（{1}） 在他的评论里提到了你", usr.Nickname, usr.Username),
                                PostTime = DateTime.Now,
                                ToUserGuid = atUser.Guid,
                                Url = Paths.Topic(topic.Guid)
                            });

                            remindedGuids.Add(atUser.Guid);
                        }
                    }
                }
            }

            #endregion

            //更新类统计信息
            topic.TbClass.ReplyCount = DB.TbReview.Count(w => w.TbTopic.ClassGuid == topic.ClassGuid) + 1;
            // Class ReplyCount adds 1 for the unsaved review, and PostCount is then rederived from
            // topics plus replies.
            topic.TbClass.PostCount = topic.TbClass.TopicCount + topic.TbClass.ReplyCount;

            //发表新评论
            DB.TbReview.Add(tbReply);
            // The review is saved before the user's ReplyCount is recounted, so the recount
            // includes it.
            DB.SaveChanges();

            //更新用户统计信息
            usr.ReplyCount = DB.TbReview.Count(w => w.UserGuid == usr.Guid);
            DB.SaveChanges();

            result.IsSuccess = true;
            result.ResultModel = tbReply;
            // A null filterMsg formats as empty, which leaves the plain success message.
            result.Message = string.Format("成功发表了评论{0}", filterMsg);

            return result;
        }

        #endregion

        #region == 编辑 ================================================

        /// <summary>
        /// 更新（编辑）主题信息
        /// </summary>
        /// <param name="guid">主题编号</param>
        /// <param name="topic">主题标题</param>
        /// <param name="content">主题内容</param>
        /// <param name="goldsPrice">阅读付费金币</param>
        /// <param name="pointsPrice">阅读付费积分</param>
        /// <param name="userGuid">发表者编号</param>
        /// <returns>业务逻辑结果</returns>
        public BLLResult<TbTopic> UpdateTopic(Guid guid, string topic, string content, decimal goldsPrice, int pointsPrice, Guid userGuid)
        {
            BLLResult<TbTopic> result = new BLLResult<TbTopic>();

            //检索用户主体
            TbUser usr = DB.TbUser.SingleOrDefault(w => w.Guid == userGuid);
            // The user must exist before ownership can be checked.
            if (usr == null)
            {
                result.Message = "未登录或用户不存在";
                return result;
            }

            //检索信息
            TbTopic msg = DB.TbTopic.SingleOrDefault(w => w.Guid == guid);
            if (msg == null)
            {
                result.Message = "信息未找到";
                return result;
            }

            //只有发表者与管理员可修改
            if (msg.UserGuid != usr.Guid && !usr.IsAdmin)
            {
                // Either the original poster or any admin may edit the topic.
                result.Message = "此信息不属于您";
                return result;
            }

            //检索主题字数下限
            int tMinl = Cfg.GetInt(SettingConfigValue.TopicMinLength);
            //标题最大长度
            int tMaxl = 100;

            // Unlike InsertTopic, a blank title is rejected here and is not derived from the
            // content.
            if (string.IsNullOrWhiteSpace(topic) || topic.Length < tMinl || topic.Length > tMaxl)
            {
                result.Message = string.Format("请输入标题，且标题长度必须在 {0} - {1} 之间", tMinl, tMaxl);
                return result;
            }

            //检索主题内容字数下限
            int cMinl = Cfg.GetInt(SettingConfigValue.TopicContentMinLength);
            // Content length is measured after HTML is stripped, with the same minimum as new
            // topics.
            if (string.IsNullOrWhiteSpace(FormatUtil.ClearHtml(content)) || FormatUtil.ClearHtml(content).Length < cMinl)
            {
                result.Message = string.Format("请输入主题内容，且内容长度必须大于（{0}）", cMinl);
                return result;
            }

            //更新数据
            msg.Topic = topic;
            // Title, content and prices are overwritten. ClassGuid and the verify state stay as
            // they were unless a filter hit below changes them.
            msg.Content = content;
            msg.GoldsPrice = goldsPrice;
            msg.PointsPrice = pointsPrice;

            //基准Tag库
            var baseTags = DictInvoke.TagsDic.Where(w => w.ClassGuid == msg.ClassGuid && w.IsSys);

            //Tag标签
            List<string> tags = new List<string>();
            int i = 0;

            // Tags are rebuilt from scratch with the same rules as posting, so tags that no longer
            // match are dropped.
            foreach (var item in baseTags)
            {
                if (msg.Topic.Contains(item.Name) || msg.Content.Contains(item.Name))
                {
                    tags.Add(item.Name);
                    i++;

                    //最多10个
                    if (i >= 10)
                    {
                        break;
                    }
                }
            }
            msg.Tags = string.Join(",", tags);

            //检查字词回避功能
            string filterMsg = null;
            foreach (var item in DB.TbFilter.ToList())
            {
                if (msg.Content.Contains(item.Text))
                {
                    //更新最后命中时间
                    item.LastTime = DateTime.Now;

                    // Editing can only clear IsVerify. A clean edit leaves the current verify
                    // state as it was.
                    msg.IsVerify = false;
                    filterMsg = "，但由于您的内容包含特殊词汇，您的信息将被转入审核区，待管理员审核之后便可显示。";

                    break;
                }
            }

            //提取内容中的图片文件
            foreach (Match match in Regex.Matches(msg.Content, _localFilesMatch, RegexOptions.IgnoreCase))
            {
                // FileImage changes only when an uploaded image is found. Content with no such
                // image keeps the previous FileImage.
                string fPath = match.Groups["path"].Value;
                string fName = match.Groups["name"].Value;

                string fUrl = fPath + "/" + fName;

                if (fUrl.StartsWith(_uploadsRootPath, true, null) && VerifyUtil.IsExtension(fUrl, ".JPG", ".JPEG", ".GIF", ".PNG", ".BMP"))
                {
                    msg.FileImage = fUrl;
                }
            }

            // One save commits the edited fields, the tags and any LastTime stamp on a matched
            // filter word.
            DB.SaveChanges();

            result.Message = string.Format("成功修改了主题{0}", filterMsg);
            result.IsSuccess = true;
            result.ResultModel = msg;

            return result;
        }

        /// <summary>
        /// 删除评论信息
        /// </summary>
        /// <param name="guid">评论编号</param>
        /// <returns>业务逻辑结果</returns>
        public BLLResult<TbReview> DeleteReview(Guid guid)
        {
            BLLResult<TbReview> result = new BLLResult<TbReview>();

            //检索评论信息
            TbReview msg = DB.TbReview.SingleOrDefault(w => w.Guid == guid);
            // An unknown id returns a failed result, and nothing is deleted.
            if (msg == null)
            {
                result.Message = "没有找到评论信息";
                return result;
            }

            //删除评论正文里面的文件
            foreach (Match match in Regex.Matches(msg.Content, _localFilesMatch, RegexOptions.IgnoreCase))
            {
                string fPath = match.Groups["path"].Value;
                string fName = match.Groups["name"].Value;

                string fUrl = fPath + "/" + fName;

                // A file is deleted only when its URL text starts with the uploads root and its
                // resolved physical path also lies inside the uploads folder.
                if (fUrl.StartsWith(_uploadsRootPath, true, null) && IsUploadsFile(fUrl))
                {
                    // File.Delete does not throw when the file does not exist.
                    File.Delete(HttpContext.Current.Server.MapPath(fUrl));
                }
            }

            // The topic and the author are read before removal so their counters can be refreshed
            // afterwards.
            TbTopic topic = msg.TbTopic;
            TbUser usr = msg.TbUser;

            DB.TbReview.Remove(msg);

            // The removal is saved first, so the counts below already exclude the deleted review
            // and need no -1.
            DB.SaveChanges();

            //更新主题、类与用户的统计信息
            topic.ReplyCount = DB.TbReview.Count(w => w.TopicGuid == topic.Guid);
            topic.TbClass.ReplyCount = DB.TbReview.Count(w => w.TbTopic.ClassGuid == topic.ClassGuid);
            topic.TbClass.PostCount = topic.TbClass.TopicCount + topic.TbClass.ReplyCount;
            usr.ReplyCount = DB.TbReview.Count(w => w.UserGuid == usr.Guid);
            DB.SaveChanges();

            result.IsSuccess = true;
            result.Message = "成功删除了评论";
            result.ResultModel = msg;

            return result;
        }

        /// <summary>
        /// 执行删除主题
        /// </summary>
        /// <param name="q">要删除的主题的查询</param>
        /// <returns>业务逻辑结果</returns>
        private BLLResult<int> DeleteTopic(IQueryable<TbTopic> q)
        {
            BLLResult<int> result = new BLLResult<int>();

            // A query that matches nothing returns a failed result and touches no files.
            if (q.Count() == 0)
            {
                result.Message = "没有找到要删除的数据";
                return result;
            }

            int i = 0;

            // ToList loads the matched topics, so deleting files and related rows cannot affect
            // the set being walked.
            q.ToList().ForEach(item =>
            {
                //删除此主题的所有评论信息
                if (item.TbReview.Count() > 0)
                {
                    //取出并循环删除正文文件
                    var rpl = item.TbReview.ToList();
                    // Files referenced in each review are removed only when they pass both upload
                    // checks and still exist on disk.
                    rpl.ForEach(nItem =>
                    {
                        foreach (Match match in Regex.Matches(nItem.Content, _localFilesMatch, RegexOptions.IgnoreCase))
                        {
                            string fPath = match.Groups["path"].Value;
                            string fName = match.Groups["name"].Value;

                            string fUrl = fPath + "/" + fName;

                            if (fUrl.StartsWith(_uploadsRootPath, true, null) && IsUploadsFile(fUrl))
                            {
                                if (File.Exists(HttpContext.Current.Server.MapPath(fUrl)))
                                {
                                    File.Delete(HttpContext.Current.Server.MapPath(fUrl));
                                }
                            }
                        }
                    });

                    // Reviews, purchase records and favourites are only marked for removal here
                    // and are committed by the single save at the end.
                    DB.TbReview.RemoveRange(item.TbReview);
                }

                //删除主题图片附件
                if (IsUploadsFile(item.FileImage) && File.Exists(HttpContext.Current.Server.MapPath(item.FileImage)))
                {
                    // IsUploadsFile returns false for a null or empty FileImage, so a topic with
                    // no image skips this step.
                    File.Delete(HttpContext.Current.Server.MapPath(item.FileImage));
                }

                //删除主题正文里面的文件
                foreach (Match match in Regex.Matches(item.Content, _localFilesMatch, RegexOptions.IgnoreCase))
                {
                    // Files in the topic body get the same double check as files in its reviews.
                    string fPath = match.Groups["path"].Value;
                    string fName = match.Groups["name"].Value;

                    string fUrl = fPath + "/" + fName;

                    if (fUrl.StartsWith(_uploadsRootPath, true, null) && IsUploadsFile(fUrl))
                    {
                        if (File.Exists(HttpContext.Current.Server.MapPath(fUrl)))
                        {
                            File.Delete(HttpContext.Current.Server.MapPath(fUrl));
                        }
                    }
                }


                //如果有买此信息的购买记录，则一并删除
                if (item.TbBuyRecord.Count > 0)
                {
                    // Purchase records of the topic are removed with it, so SelectBuyRecord will
                    // not return them.
                    DB.TbBuyRecord.RemoveRange(item.TbBuyRecord);
                }

                //如果收藏过此信息，则一并删除
                if (item.TbFav.Count > 0)
                {
                    DB.TbFav.RemoveRange(item.TbFav);
                }

                // i counts the topics that were processed and becomes the ResultModel.
                i++;
            });

            // RemoveRange enumerates q again and marks every matching topic as deleted.
            DB.TbTopic.RemoveRange(q);

            // This branch is reached only when the ForEach saw no topics after the earlier count
            // found some.
            if (i == 0)
            {
                result.Message = "没有删除任何信息";
                return result;
            }

            // All row deletions for every matched topic are committed in this one save, while the
            // files are already gone from disk.
            DB.SaveChanges();

            result.ResultModel = i;
            result.IsSuccess = true;
            result.Message = "信息已成功删除";

            return result;
        }

        /// <summary>
        /// 删除主题信息
        /// </summary>
        /// <param name="guid">信息编号，不为空时按编号删除</param>
        /// <param name="userGuid">用户编号，不为空时仅删除此用户的信息</param>
        /// <returns>业务逻辑结果</returns>
        public BLLResult<int> DeleteTopic(Guid? guid, Guid? userGuid)
        {
            // At least one criterion is required, so this method can never delete every topic.
            if (guid == null && userGuid == null)
            {
                return new BLLResult<int>() { Message = "参数错误，不可删除" };
            }

            var q = DB.TbTopic.AsQueryable();

            // When both ids are given, a topic is deleted only if it has that id and belongs to
            // that user.
            if (guid != null) { q = q.Where(w => w.Guid == guid); }

            if (userGuid != null) { q = q.Where(w => w.UserGuid == userGuid); }

            // Counts, files and related rows are handled by the private query-based overload.
            return DeleteTopic(q);
        }

        /// <summary>
        /// 更新（编辑）审核信息
        /// </summary>
        /// <param name="guid">信息编号</param>
        /// <returns>业务逻辑结果</returns>
        public BLLResult<TbTopic> UpdateTopicVerify(Guid guid)
        {
            BLLResult<TbTopic> result = new BLLResult<TbTopic>();

            TbTopic msg = DB.TbTopic.SingleOrDefault(w => w.Guid == guid);
            if (msg == null)
            {
                result.Message = "信息未找到";
                return result;
            }

            // Each call flips the flag. For example, a verified topic becomes unverified, and a
            // second call restores it.
            msg.IsVerify = !msg.IsVerify;

            DB.SaveChanges();

            // ResultModel is left unset, so callers only learn whether the flag flipped.
            result.IsSuccess = true;
            result.Message = "更新成功";

            return result;
        }

        #endregion

        #region == 详细 ================================================

        /// <summary>
        /// 按编号取得主题信息
        /// </summary>
        /// <param name="guid">编号</param>
        /// <param name="isVerify">是否已通过审核</param>
        /// <returns>主题信息</returns>
        public BLLResult<TbTopic> GetTopic(Guid guid, bool? isVerify)
        {
            BLLResult<TbTopic> result = new BLLResult<TbTopic>();

            var q = DB.TbTopic.Where(w => w.Guid == guid);

            // A null isVerify finds the topic in either state, while true or false hides topics in
            // the other state.
            if (isVerify != null) { q = q.Where(w => w.IsVerify == isVerify); }

            // The id filter yields at most one row, so SingleOrDefault returns the topic or null.
            result.ResultModel = q.SingleOrDefault();

            if (result.ResultModel == null)
            {
                result.Message = "信息未找到";
                return result;
            }

            result.IsSuccess = true;
            result.Message = "信息已找到";

            return result;
        }

        /// <summary>
        /// 【管理员】移动主题到指定类
        /// </summary>
        /// <param name="guid">主题编号</param>
        /// <param name="toClassGuid">目标类编号</param>
        /// <returns>业务逻辑结果</returns>
        public BLLResult<int> MoveTopicClass(Guid guid, Guid toClassGuid)
        {
            BLLResult<int> result = new BLLResult<int>();

            //检索信息
            TbTopic msg = DB.TbTopic.SingleOrDefault(w => w.Guid == guid);
            //检索目标栏目
            TbClass tc = DB.TbClass.SingleOrDefault(w => w.Guid == toClassGuid);

            // A missing topic and a missing target class give the same message.
            if (msg == null || tc == null)
            {
                result.Message = "信息或目标类别未找到";
                return result;
            }

            //更新类别编号
            msg.ClassGuid = tc.Guid;

            // Only ClassGuid changes, and the TopicCount, ReplyCount and PostCount of both classes
            // are left untouched.
            DB.SaveChanges();

            result.Message = "成功转移了信息到目标类";
            result.IsSuccess = true;

            return result;
        }

        /// <summary>
        /// 购买付费信息
        /// </summary>
        /// <param name="msgGuid">信息编号</param>
        /// <param name="userGuid">买家编号</param>
        /// <returns>业务逻辑结果</returns>
        public BLLResult<TbBuyRecord> Buy(Guid msgGuid, Guid userGuid)
        {
            BLLResult<TbBuyRecord> result = new BLLResult<TbBuyRecord>();

            //检索用户主体
            TbUser usr = DB.TbUser.SingleOrDefault(w => w.Guid == userGuid);
            if (usr == null)
            {
                result.Message = "未登录或用户不存在";
                return result;
            }

            //检索信息
            TbTopic msg = DB.TbTopic.SingleOrDefault(w => w.Guid == msgGuid);
            if (msg == null)
            {
                result.Message = "信息未找到";
                return result;
            }
            //检索是否无需购买
            if (msg.GoldsPrice <= 0 && msg.PointsPrice <= 0)
            {
                // A topic is free when neither price is positive, so a negative price counts as
                // free.
                result.Message = "此信息无需购买";
                return result;
            }

            //检索信息发起者
            TbUser poster = DB.TbUser.SingleOrDefault(w => w.Guid == msg.UserGuid);
            // The poster must exist to receive the payment, otherwise nothing is charged.
            if (poster == null)
            {
                result.Message = "信息的发起人未找到";
                return result;
            }

            //检索购买者是否已购买过此信息
            if (DB.TbBuyRecord.Count(w => w.TopicGuid == msg.Guid && w.UserGuid == usr.Guid) > 0)
            {
                // A user can buy a topic only once, and each purchase is matched by topic and
                // buyer.
                result.Message = "您已经购买过此信息，无需再次购买";
                return result;
            }

            // Both balances must cover their prices at once. For example, 10 golds and 3 points
            // are rejected for a topic priced at 5 golds and 5 points.
            if (usr.Golds < msg.GoldsPrice || usr.Points < msg.PointsPrice)
            {
                result.Message = string.Format("此信息需要 {0} 金币，{1} 积分，但您目前只有 {2} 金币，{3} 积分"
                    , msg.GoldsPrice.ToString("f"), msg.PointsPrice
                    , usr.Golds.ToString("f"), usr.Points);
                return result;
            }

            //写入交易记录
            TbBuyRecord br = new TbBuyRecord()
            {
                Guid = Guid.NewGuid(),
                BuyTime = DateTime.Now,
                Golds = msg.GoldsPrice,
                Points = msg.PointsPrice,
                TopicGuid = msg.Guid,
                UserGuid = usr.Guid,
                UserNickname = usr.Nickname,
                UserUsername = usr.Username
            };
            // The record keeps a copy of the prices and of the buyer's names as they are at
            // purchase time.
            DB.TbBuyRecord.Add(br);

            //转帐
            if (br.Golds > 0)
            {
                // Only positive amounts move. For example, a price of 5 golds takes a buyer from
                // 10 to 5 and adds 5 to the poster.
                usr.Golds -= br.Golds;
                poster.Golds += br.Golds;
            }
            if (br.Points > 0)
            {
                // Points transfer in the same way and only when the point price is positive.
                usr.Points -= br.Points;
                poster.Points += br.Points;
            }

            //消息提示
            DB.TbRemind.Add(new TbRemind()
            {
                Guid = Guid.NewGuid(),
                IsNew = true,
                Message = string.Format("您的信息“{0}”已被 {1}（{2}）购买了，您收入 {3} 金币，{4} 积分"
                    , msg.Topic, usr.Nickname, usr.Username, br.Golds.ToString("f"), br.Points),
                PostTime = DateTime.Now,
                ToUserGuid = poster.Guid,
                Url = Paths.Topic(msg.Guid)
            });

            // The record, both balance changes and the reminder are committed together in this one
            // save.
            DB.SaveChanges();

            result.Message = "成功购买了付费信息";
            result.IsSuccess = true;
            // The new purchase record is returned so the caller can show what was paid.
            result.ResultModel = br;

            return result;
        }

        #endregion
    }
}
