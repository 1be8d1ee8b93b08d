/*
 * Business logic for categories stored in DB.TbClass, the data context the class inherits. It
 * lists them, looks one up by Local or by Guid, and inserts, updates and deletes them. Every
 * method returns a BLLResult whose IsSuccess is set to true only on its success path. Every other
 * path leaves only a message. Deletes are refused while topics still point at the category.
 * Inserts and updates check that Name and Local are unique, and an update also recounts the
 * category's topics and replies. Changes are written only by the SaveChanges call on a success
 * path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CaldaBex.Data;

namespace CaldaBex.BLL
{
    /// <summary>
    /// 类别业务逻辑
    /// </summary>
    public class BLLClass : _BLLBase
    {
        /// <summary>
        /// A null isShow returns every category, while true or false keeps only matching rows.
        /// Results are sorted ascending by Sorting either way.
        /// </summary>
        public BLLResult<List<TbClass>> SelectClass(bool? isShow)
        {
            var result = new BLLResult<List<TbClass>>();
            var list = DB.TbClass.AsQueryable();
            if (isShow.HasValue)
            {
                list = list.Where(w => w.IsShow == isShow);
            }
            list = list.OrderBy(w => w.Sorting);
            // Count runs as its own query on the same filtered set before ToList loads the rows.
            // ListNumber therefore matches the number of categories returned.
            result.ListNumber = list.Count();
            result.ResultModel = list.ToList();
            result.IsSuccess = true;
            result.Message = "类别列表查询完毕";
            return result;
        }

        /// <summary>
        /// Matches on Local and takes the first hit. Insert and update keep Local unique, so at
        /// most one row is expected. On a miss only Message is set.
        /// </summary>
        public BLLResult<TbClass> GetClass(string local)
        {
            var result = new BLLResult<TbClass>();
            var obj = DB.TbClass.FirstOrDefault(w => w.Local == local);
            if (obj == null)
            {
                result.Message = "类别未找到";
            }
            else
            {
                result.IsSuccess = true;
                result.ResultModel = obj;
                result.Message = "类别已找到";
            }
            return result;
        }

        /// <summary>
        /// Same lookup as the Local overload, but keyed by the category's Guid.
        /// </summary>
        public BLLResult<TbClass> GetClass(Guid guid)
        {
            var result = new BLLResult<TbClass>();
            var obj = DB.TbClass.FirstOrDefault(w => w.Guid == guid);
            if (obj == null)
            {
                result.Message = "类别未找到";
            }
            else
            {
                result.IsSuccess = true;
                result.ResultModel = obj;
                result.Message = "类别已找到";
            }
            return result;
        }

        /// <summary>
        /// 删除类别，类别里还有信息时不允许删除
        /// </summary>
        public BLLResult<TbClass> DeleteClass(Guid guid)
        {
            var result = new BLLResult<TbClass>();
            // SingleOrDefault throws rather than picking one if more than one row shares the Guid.
            var delObj = DB.TbClass.SingleOrDefault(w => w.Guid == guid);
            if (delObj == null)
            {
                result.Message = "要删除的类别不存在";
            }
            else
            {
                // Any topic whose ClassGuid equals this category blocks the delete. For example, a
                // single remaining topic gives the refusal message, and nothing is removed.
                if (DB.TbTopic.Count(w => w.ClassGuid == delObj.Guid) > 0)
                {
                    result.Message = "即将删除的类别里还有信息，在此情况下类别不允许删除";
                }
                else
                {
                    DB.TbClass.Remove(delObj);
                    DB.SaveChanges();
                    result.IsSuccess = true;
                    // The entity was just removed and saved, so it is returned only as a record of
                    // what was deleted.
                    result.ResultModel = delObj;
                    result.Message = "类别已成功删除";
                }
            }
            return result;
        }

        /// <summary>
        /// 增加类别，类别的名称和别名不能与现有类别重复
        /// </summary>
        public BLLResult<TbClass> InsertClass(string name, string local, string listViewName, string infoViewName, bool isUserPost, bool isPostReview, int pageSize,
            string meta, bool isShow, int sorting, int limitPoints)
        {
            var result = new BLLResult<TbClass>();
            // A fresh Guid is generated and the post, reply and topic counters start at zero. The
            // object is added to the context only after validation passes.
            var obj = new TbClass
            {
                Guid = Guid.NewGuid(),
                Name = name,
                Local = local,
                ListViewName = listViewName,
                InfoViewName = infoViewName,
                IsUserPost = isUserPost,
                IsPostReview = isPostReview,
                PageSize = pageSize,
                Meta = meta,
                IsShow = isShow,
                Sorting = sorting,
                LimitPoints = limitPoints,
                PostCount = 0,
                ReplyCount = 0,
                TopicCount = 0,
            };
            // The checks run in a fixed order: blank name, duplicate Name, then duplicate Local.
            // The first failure decides the message.
            if (String.IsNullOrWhiteSpace(obj.Name))
            {
                result.Message = "没有设置类别名称";
            }
            else if (DB.TbClass.Count(w => w.Name == obj.Name) > 0)
            {
                result.Message = "类别的名称与现有类别重复，请检查";
            }
            else if (DB.TbClass.Count(w => w.Local == obj.Local) > 0)
            {
                result.Message = "类别的别名与现有类别重复，请检查";
            }
            else
            {
                DB.TbClass.Add(obj);
                DB.SaveChanges();
                result.IsSuccess = true;
                result.ResultModel = obj;
                result.Message = "类别已成功增加";
            }
            return result;
        }

        /// <summary>
        /// 修改类别，类别的名称和别名不能与其他类别重复，并重新统计类别的主题数和回复数
        /// </summary>
        public BLLResult<TbClass> UpdateClass(Guid guid, string name, string local, string listViewName, string infoViewName, bool isUserPost, bool isPostReview,
            int pageSize, string meta, bool isShow, int sorting, int limitPoints)
        {
            var result = new BLLResult<TbClass>();
            // The loaded entity is changed in place below. Nothing is persisted unless the later
            // checks pass and SaveChanges runs.
            var editObj = DB.TbClass.SingleOrDefault(w => w.Guid == guid);
            if (editObj == null)
            {
                result.Message = "要修改的类别没有找到，请核对";
            }
            else
            {
                editObj.Name = name;
                editObj.Local = local;
                editObj.ListViewName = listViewName;
                editObj.InfoViewName = infoViewName;
                editObj.IsUserPost = isUserPost;
                editObj.IsPostReview = isPostReview;
                editObj.PageSize = pageSize;
                editObj.Meta = meta;
                editObj.IsShow = isShow;
                editObj.Sorting = sorting;
                editObj.LimitPoints = limitPoints;
                // The counters are recomputed from the database instead of being trusted. For
                // example, 3 topics carrying 5 reviews in total give TopicCount 3, ReplyCount 5
                // and PostCount 8.
                editObj.TopicCount = DB.TbTopic.Count(w => w.ClassGuid == editObj.Guid);
                // Reviews are tied to the category through their topic's ClassGuid, not through a
                // column of their own.
                editObj.ReplyCount = DB.TbReview.Count(w => w.TbTopic.ClassGuid == editObj.Guid);
                editObj.PostCount = editObj.TopicCount + editObj.ReplyCount;

                if (String.IsNullOrWhiteSpace(editObj.Name))
                {
                    result.Message = "没有设置类别名称";
                }
                else if (DB.TbClass.Count(w => w.Name == editObj.Name
                    && w.Guid != editObj.Guid) > 0)
                {
                    result.Message = "类别的名称与现有类别重复，请检查";
                }
                else if (DB.TbClass.Count(w => w.Local == editObj.Local
                    && w.Guid != editObj.Guid) > 0)
                {
                    result.Message = "类别的别名与现有类别重复，请检查";
                }
                else
                {
                    // This writes both the assigned fields and the recomputed counters in one
                    // save.
                    DB.SaveChanges();
                    result.IsSuccess = true;
                    result.ResultModel = editObj;
                    result.Message = "类别已成功修改";
                }
            }
            return result;
        }
    }
}
