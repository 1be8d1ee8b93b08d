/*
 * Create, read, update, delete and paged listing of TbHtmlBlock rows through the inherited DB
 * context. Every method builds a BLLResult and fills in Message. IsSuccess and ResultModel are set
 * only on the success path, so callers should check IsSuccess first. Insert and update keep Name
 * unique by running a count query before writing. Each write is saved with its own SaveChanges
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaBex.Data;

namespace CaldaBex.BLL
{
    /// <summary>
    /// 代码区块
    /// </summary>
    public class BLLHtmlBlock : _BLLBase
    {
        /// <summary>
        /// 新增HtmlBlock
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="code">代码片断</param>
        /// <returns>HtmlBlock</returns>
        public BLLResult<TbHtmlBlock> InsertHtmlBlock(string name, string code)
        {
            var r = new BLLResult<TbHtmlBlock>();
            //重复的代码块
            if (string.IsNullOrWhiteSpace(name) || DB.TbHtmlBlock.Count(w => w.Name == name) > 0)
            {
                // A blank or whitespace name also reaches this branch, so empty input gets the
                // duplicate message rather than a separate one.
                r.Message = "代码块重复，请重试";
                return r;
            }
            // LastPost records the local time of the insert, and SelectHtmlBlock sorts on it,
            // newest first.
            var newObj = new TbHtmlBlock
            {
                Guid = Guid.NewGuid(),
                LastPost = DateTime.Now,
                Name = name,
                Code = code
            };
            #region 实体插入
            DB.TbHtmlBlock.Add(newObj);
            DB.SaveChanges();
            #endregion
            r.Message = "代码块新增成功";
            r.IsSuccess = true;
            r.ResultModel = newObj;
            return r;
        }

        /// <summary>
        /// 更新TbHtmlBlock
        /// </summary>
        /// <param name="guid">要修改的Guid</param>
        /// <param name="name">名称</param>
        /// <param name="code">代码片断</param>
        /// <returns>TbHtmlBlock</returns>
        public BLLResult<TbHtmlBlock> UpdateHtmlBlock(Guid guid, string name, string code)
        {
            var r = new BLLResult<TbHtmlBlock>();
            // SingleOrDefault returns null when no row matches and throws if more than one row
            // shares the Guid.
            var editObj = DB.TbHtmlBlock.SingleOrDefault(w => w.Guid == guid);
            if (editObj == null)
            {
                r.Message = "要修改的代码块没有找到，请核对";
                return r;
            }

            // The tracked entity is changed before the checks below. An early return skips
            // SaveChanges, but these edits stay pending in this DB context, and a later
            // SaveChanges on the same instance would write them.
            editObj.Name = name;
            editObj.Code = code;
            editObj.LastPost = DateTime.Now;
            if (string.IsNullOrWhiteSpace(editObj.Name))
            {
                r.Message = "没有设置代码块名称";
                return r;
            }
            // Rows with the block's own Guid are left out of the count, so saving a block under
            // its current name passes this check.
            if (DB.TbHtmlBlock.Count(w => w.Name == editObj.Name && w.Guid != editObj.Guid) > 0)
            {
                r.Message = "代码块的名称与现有类别重复，请检查";
                return r;
            }
            DB.SaveChanges();
            r.IsSuccess = true;
            r.ResultModel = editObj;
            r.Message = "代码块已成功修改";
            return r;
        }

        /// <summary>
        /// 通过GUID删除一个HtmlBlock
        /// </summary>
        /// <param name="guid">编号</param>
        /// <returns>TbHtmlBlock</returns>
        public BLLResult<TbHtmlBlock> DeleteHtmlBlock(Guid guid)
        {
            var r = new BLLResult<TbHtmlBlock>();
            var delObj = DB.TbHtmlBlock.SingleOrDefault(w => w.Guid == guid);
            if (delObj == null)
            {
                r.Message = "代码块不存在";
                return r;
            }
            // The removed entity is still returned in ResultModel, so the caller can show what was
            // deleted.
            DB.TbHtmlBlock.Remove(delObj);
            DB.SaveChanges();
            r.Message = "代码块删除成功";
            r.IsSuccess = true;
            r.ResultModel = delObj;
            return r;
        }

        /// <summary>
        /// 列表查询
        /// </summary>
        /// <param name="pageSize">每页记录</param>
        /// <param name="pageCurr">当前页</param>
        /// <returns>TbHtmlBlock列表</returns>
        public BLLResult<List<TbHtmlBlock>> SelectHtmlBlock(int pageSize, int pageCurr)
        {
            // Page numbers below 1 are clamped to 1, while pageSize is used as given. For example,
            // pageSize 10 and pageCurr 3 skip 20 rows and take the next 10.
            if (pageCurr < 1) { pageCurr = 1; }
            var r = new BLLResult<List<TbHtmlBlock>>();
            var list = DB.TbHtmlBlock.OrderByDescending(w => w.LastPost);
            // ListNumber holds the total row count before paging, so callers can work out the page
            // count.
            r.ListNumber = list.Count();
            r.ResultModel = list.Skip((pageCurr - 1) * pageSize).Take(pageSize).ToList();
            r.IsSuccess = true;
            r.Message = "代码块列表查询完毕";
            return r;
        }

        /// <summary>
        /// 通过Guid获取一个TbHtmlBlock
        /// </summary>
        /// <param name="guid">Guid</param>
        /// <returns>TbHtmlBlock</returns>
        public BLLResult<TbHtmlBlock> GetHtmlBlock(Guid guid)
        {
            var r = new BLLResult<TbHtmlBlock>();
            // An unknown Guid returns IsSuccess false with a null ResultModel.
            var obj = DB.TbHtmlBlock.SingleOrDefault(w => w.Guid == guid);
            if (obj == null)
            {
                r.Message = "TbHtmlBlock未找到";
                return r;
            }
            r.IsSuccess = true;
            r.ResultModel = obj;
            r.Message = "TbHtmlBlock已找到";
            return r;
        }
    }

}
