/*
 * Manages TbTag rows: it creates tags with unique names, finds one by Guid or name, updates,
 * deletes, and lists them in pages with optional filters for class and system flag. On create and
 * update, PostCount is recomputed as the number of topics whose title or content contains the tag
 * text. The class link is set only when the given Guid matches an existing TbClass. Each method
 * returns a BLLResult and saves immediately.
 */
using System;
using System.Web.Mvc;
using System.Linq;
using CaldaBex.Data;
using CaldaBex.Common;
using System.Collections.Generic;
using System.Web;

namespace CaldaBex.BLL
{
    /// <summary>
    /// 标签业务逻辑
    /// </summary>
    public class BLLTag : _BLLBase
    {
        /// <summary>
        /// 新增标签
        /// </summary>
        /// <param name="classGuid">分类标识</param>
        /// <param name="txt">标签内容</param>
        /// <param name="isSys">是否系统强制添加</param>
        /// <param name="sorting">排序值</param>
        /// <returns>通用返回值</returns>
        public BLLResult<TbTag> InsertTag(Guid? classGuid, string txt, bool isSys, int sorting)
        {
            var res = new BLLResult<TbTag>();
            // As with filters, blank text and a name that already exists both take the else branch
            // and get the duplicate message.
            if (!string.IsNullOrWhiteSpace(txt) && DB.TbTag.Count(w => w.Name == txt) <= 0)
            {
                // PostCount is a substring count made at insert time: the tag "net" also counts
                // topics that only contain "network". This class does not update it when topics
                // change later.
                var model = new TbTag
                {
                    Guid = Guid.NewGuid(),
                    Name = txt,
                    IsSys = isSys,
                    Sorting = sorting,
                    PostCount = DB.TbTopic.Count(w => w.Topic.Contains(txt) || w.Content.Contains(txt))
                };
                //查询分类
                TbClass tbClass = null;
                // A class Guid that matches no TbClass leaves ClassGuid unset and does not fail
                // the insert.
                if (classGuid.HasValue)
                    tbClass = DB.TbClass.SingleOrDefault(w => w.Guid == classGuid);
                if (tbClass != null)
                    model.ClassGuid = tbClass.Guid;

                DB.TbTag.Add(model);
                DB.SaveChanges();
                res.Message = "标签新增成功";
                res.IsSuccess = true;
                res.ResultModel = model;
            }
            else
                res.Message = "标签重复，请重试";

            return res;
        }

        /// <summary>
        /// 查找标签
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public BLLResult<TbTag> GetTag(Guid guid, string name)
        {
            var res = new BLLResult<TbTag>();
            // The match is Guid OR name. When the Guid matches one tag and the name another,
            // FirstOrDefault with no ordering does not fix which of the two is returned.
            var model = DB.TbTag.FirstOrDefault(w => w.Guid == guid || w.Name == name);
            if (model == null)
                res.Message = "标签未找到";
            else
            {
                res.IsSuccess = true;
                res.ResultModel = model;
                res.Message = "标签已找到";
            }
            return res;
        }

        /// <summary>
        /// 修改标签
        /// </summary>
        /// <param name="guid">标识</param>
        /// <param name="classGuid">分类标识</param>
        /// <param name="txt">标签内容</param>
        /// <param name="isSys">是否系统强制添加</param>
        /// <param name="sorting">排序值</param>
        /// <returns>通用返回值</returns>
        public BLLResult<TbTag> UpdateTag(Guid guid, Guid? classGuid, string txt, bool isSys, int sorting)
        {
            var res = new BLLResult<TbTag>();
            var model = DB.TbTag.SingleOrDefault(w => w.Guid == guid);
            if (model == null)
                res.Message = "标签没有找到";
            else
            {
                // The duplicate check leaves out this tag's own row, so saving under its current
                // name passes, while blank text is refused with the duplicate message.
                if (!string.IsNullOrWhiteSpace(txt) && DB.TbTag.Count(w => w.Name == txt && w.Guid != model.Guid) <= 0)
                {
                    model.Name = txt;
                    model.IsSys = isSys;
                    model.Sorting = sorting;
                    // PostCount is recomputed for the new text, using the same Contains rule as
                    // InsertTag.
                    model.PostCount = DB.TbTopic.Count(w => w.Topic.Contains(txt) || w.Content.Contains(txt));
                    //查询分类
                    TbClass cla = null;
                    // Unlike InsertTag, a null or unmatched class Guid here clears any existing
                    // class link.
                    if (classGuid.HasValue)
                        cla = DB.TbClass.SingleOrDefault(w => w.Guid == classGuid);
                    if (cla == null)
                        model.ClassGuid = null;
                    else
                        model.ClassGuid = cla.Guid;

                    // The model came from the context and is tracked, so SaveChanges writes the
                    // changed properties with no Add call.
                    DB.SaveChanges();
                    res.Message = "标签修改成功";
                    res.IsSuccess = true;
                    res.ResultModel = model;
                }
                else
                    res.Message = "标签重复，请重试";
            }

            return res;
        }

        /// <summary>
        /// 删除标签
        /// </summary>
        /// <param name="guid">标识</param>
        /// <returns>通用返回值</returns>
        public BLLResult<TbTag> DeleteTag(Guid guid)
        {
            var res = new BLLResult<TbTag>();
            var model = DB.TbTag.SingleOrDefault(w => w.Guid == guid);
            if (model == null)
                res.Message = "标签不存在";
            else
            {
                DB.TbTag.Remove(model);
                DB.SaveChanges();
                res.Message = "标签删除成功";

                res.IsSuccess = true;
                res.ResultModel = model;
            }

            return res;
        }

        /// <summary>
        /// 查询标签
        /// </summary>
        /// <param name="classGuid">分类Guid</param>
        /// <param name="isSys">是否系统默认添加</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="pageCurr">当前页</param>
        /// <param name="order">排序方式</param>
        /// <returns></returns>
        public BLLResult<List<TbTag>> SelectTag(Guid? classGuid, bool? isSys, int pageSize, int pageCurr, OrderMode order)
        {
            if (pageCurr < 1)
                pageCurr = 1;

            var res = new BLLResult<List<TbTag>>();
            // Every filter is optional: a null classGuid or isSys adds no Where clause.
            var q = DB.TbTag.AsQueryable();
            //查询分类
            if (classGuid.HasValue)
                q = q.Where(w => w.ClassGuid == classGuid);
            //查询是否系统默认
            if (isSys.HasValue)
                q = q.Where(w => w.IsSys == isSys);

            // SortAsc and SortDesc order by Sorting, and Last orders by PostCount from high to
            // low. Any other OrderMode adds no ordering.
            switch (order)
            {
                case OrderMode.SortAsc:
                    q = q.OrderBy(w => w.Sorting);
                    break;
                case OrderMode.SortDesc:
                    q = q.OrderByDescending(w => w.Sorting);
                    break;
                case OrderMode.Last:
                    q = q.OrderByDescending(w => w.PostCount);
                    break;
            }

            // ListNumber counts the filtered rows before paging. With pageSize 10 and pageCurr 2,
            // the page holds items 11–20.
            res.ListNumber = q.Count();
            res.ResultModel = q.Skip((pageCurr - 1) * pageSize).Take(pageSize).ToList();
            res.IsSuccess = true;
            res.Message = "标签列表查询完毕";

            return res;
        }
    }
}
