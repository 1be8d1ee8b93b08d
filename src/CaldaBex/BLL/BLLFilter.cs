/*
 * Keeps a list of filter words in the TbFilter table. Its methods add a word only when it is
 * non-blank and not already stored, remove a word by its Guid, and list the words a page at a time
 * in order of their text. Each method builds a BLLResult, sets IsSuccess only on the success path,
 * and writes through the inherited DB member, saving each change at once.
 */
using System;
using System.Web.Mvc;
using System.Linq;
using CaldaBex.Data;
using CaldaBex.Common;
using System.Collections.Generic;

namespace CaldaBex.BLL
{
    /// <summary>
    /// 过滤器业务逻辑
    /// </summary>
    public class BLLFilter : _BLLBase
    {
        /// <summary>
        /// 新增词汇
        /// </summary>
        /// <param name="txt">词汇</param>
        /// <returns>通用返回值</returns>
        public BLLResult<TbFilter> InsertFilter(string txt)
        {
            var res = new BLLResult<TbFilter>();
            // Blank text and an exact duplicate both fall into the else branch, so a
            // whitespace-only word is reported with the duplicate message too.
            if (!string.IsNullOrWhiteSpace(txt) && DB.TbFilter.Count(w => w.Text == txt) <= 0)
            {
                var model = new TbFilter
                {
                    Guid = Guid.NewGuid(),
                    AddTime = DateTime.Now,
                    LastTime = DateTime.Now,
                    Text = txt
                };
                DB.TbFilter.Add(model);
                DB.SaveChanges();
                res.Message = "过滤器新增成功";
                res.IsSuccess = true;
                res.ResultModel = model;
            }
            else
                res.Message = "过滤器重复，请重试";

            return res;
        }

        /// <summary>
        /// 删除过滤器
        /// </summary>
        /// <param name="guid">标识</param>
        /// <returns>通用返回值</returns>
        public BLLResult<TbFilter> DeleteFilter(Guid guid)
        {
            var res = new BLLResult<TbFilter>();
            // SingleOrDefault gives null when no row has this Guid, which leads to the not-found
            // message.
            var model = DB.TbFilter.SingleOrDefault(w => w.Guid == guid);
            if (model == null)
                res.Message = "过滤器不存在";
            else
            {
                DB.TbFilter.Remove(model);
                DB.SaveChanges();
                res.Message = "过滤器删除成功";

                res.IsSuccess = true;
                // The returned model is the entity that was just removed, so callers can still
                // read its fields after deletion.
                res.ResultModel = model;
            }

            return res;
        }

        /// <summary>
        /// 查询过滤器
        /// </summary>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageCurr">当前页码</param>
        /// <returns>通用返回值</returns>
        public BLLResult<List<TbFilter>> SelectFilter(int pageSize, int pageCurr)
        {
            // Page numbers below 1 are raised to 1, while pageSize is used as given.
            if (pageCurr < 1)
                pageCurr = 1;

            var res = new BLLResult<List<TbFilter>>();

            var q = DB.TbFilter.OrderBy(w => w.Text);
            res.ListNumber = q.Count();
            // With pageSize 20 and pageCurr 3, Skip(40) and Take(20) return rows 41–60 of the
            // text-sorted list, and ListNumber holds the full count taken before paging.
            res.ResultModel = q.Skip((pageCurr - 1) * pageSize).Take(pageSize).ToList();
            res.IsSuccess = true;
            res.Message = "过滤器列表查询完毕";

            return res;
        }
    }
}
