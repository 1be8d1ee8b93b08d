/*
 * Inserts and updates TbPage rows through the inherited DB context. Before writing, each method
 * requires Local and Title to be non-blank and Local to be unique among pages. It then saves and
 * returns the entity in a BLLResult. On any failed check, Message explains why, IsSuccess stays
 * false and nothing is saved.
 */
using System;
using System.Linq;
using CaldaBex.Data;

namespace CaldaBex.BLL
{
    public class BLLPage : _BLLBase
    {

        /// <summary>
        /// 新增单页
        /// </summary>
        /// <param name="local">本地地址</param>
        /// <param name="title">页面标题</param>
        /// <param name="content">页面内容</param>
        /// <param name="sorting">排序</param>
        /// <param name="isshow">是否显示</param>
        /// <returns>新增结果</returns>
        public BLLResult<TbPage> InsertPage(string local, string title, string content, int sorting, bool isshow)
        {
            var r = new BLLResult<TbPage>();

            #region 数据验证
            //判断数据
            if (string.IsNullOrWhiteSpace(local) || string.IsNullOrWhiteSpace(title))
            {
                // The check rejects null, empty and whitespace-only values for either field.
                r.Message = "请输入文件地址和标题";
                return r;
            }
            //重复文件地址
            if (!string.IsNullOrWhiteSpace(local) && DB.TbPage.Count(w => w.Local == local) > 0)
            {
                // Local is already known to be non-blank at this point, so only the count of pages
                // with the same address decides this branch.
                r.Message = "文件地址重复，请重试";
                return r;
            }
            #endregion

            #region 单页新增
            //实体化
            var newObj = new TbPage
            {
                Guid = Guid.NewGuid(),
                Local = local,
                Title = title,
                Content = content,
                Sorting = sorting,
                IsShow = isshow,
                PostTime = DateTime.Now,
                LastTime = DateTime.Now
            };
            //增加实体
            DB.TbPage.Add(newObj);
            // PostTime and LastTime each read DateTime.Now separately, so the two values can
            // differ by a tiny amount on a new page.
            DB.SaveChanges();
            #endregion
            r.Message = "单页新增成功";
            r.IsSuccess = true;
            r.ResultModel = newObj;
            return r;
        }


        /// <summary>
        /// 修改单页
        /// </summary>
        /// <param name="guid">主键</param>
        /// <param name="local">本地地址</param>
        /// <param name="title">页面标题</param>
        /// <param name="content">页面内容</param>
        /// <param name="sorting">排序</param>
        /// <param name="isshow">是否显示</param>
        /// <returns>修改结果</returns>
        public BLLResult<TbPage> UpdatePage(Guid guid, string local, string title, string content, int sorting, bool isshow)
        {
            var r = new BLLResult<TbPage>();

            #region 数据验证
            //判断数据
            if (string.IsNullOrWhiteSpace(local) || string.IsNullOrWhiteSpace(title))
            {
                r.Message = "请输入编码、文件地址和标题";
                return r;
            }
            //查找待修改的单页
            var editObj = DB.TbPage.SingleOrDefault(w => w.Guid == guid);
            if (editObj == null)
            {
                // The Guid matched no page, so nothing is changed.
                r.Message = "单页不存在，请重试";
                return r;
            }
            //重复文件地址
            if (!string.IsNullOrWhiteSpace(local) && DB.TbPage.Count(w => w.Local == local && w.Guid != editObj.Guid) > 0)
            {
                // The page being edited is left out of the count, so keeping its own address
                // passes.
                r.Message = "文件地址重复，请重试";
                return r;
            }
            #endregion
            #region 单页修改

            // All checks above run before any field is assigned, so a rejected update leaves the
            // tracked entity unchanged.
            editObj.Local = local;
            editObj.Title = title;
            editObj.Content = content;
            editObj.Sorting = sorting;
            editObj.IsShow = isshow;
            // PostTime is left as it was, and only LastTime moves forward on each edit.
            editObj.LastTime = DateTime.Now;
            #endregion

            DB.SaveChanges();
            r.Message = "单页修改成功";
            r.IsSuccess = true;
            r.ResultModel = editObj;
            return r;
        }

    }
}
