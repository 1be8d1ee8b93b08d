/*
 * Creates, edits, removes and reads user levels in the TbLevel table, and wraps each outcome in a
 * BLLResult. When a check fails, IsSuccess stays false and Message gives the reason. Insert
 * rejects a blank key or name, and any row that already uses either one. Update finds the row by
 * Guid, leaves its Key untouched, and checks the new name only against other rows. Writes go
 * through the inherited DB object and are committed with SaveChanges before the result is
 * returned; the list query sorts by PointsLine in ascending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaBex.Data;

namespace CaldaBex.BLL
{
    /// <summary>
    /// 用户等级业务逻辑
    /// </summary>
    public class BLLLevel : _BLLBase
    {
        /// <summary>
        /// 新增等级
        /// </summary>
        /// <param name="key">等级标识</param>
        /// <param name="name">等级名称</param>
        /// <param name="pointsLine">积分线</param>
        /// <returns>通用返回值</returns>
        public BLLResult<TbLevel> InsertLevel(string key, string name, int pointsLine)
        {
            // IsSuccess starts false, so each early return below reports failure with only Message
            // set.
            var res = new BLLResult<TbLevel>();
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(name))
            {
                res.Message = "请输入等级标识和等级名称";
                return res;
            }
            // One query covers both uniqueness rules: a row that matches the key or the name
            // blocks the insert, so a new key paired with an existing row's name still fails.
            if (DB.TbLevel.Count(w => w.Key == key || w.Name == name) > 0)
            {
                res.Message = "等级标识或名称重复，请重试";
                return res;
            }
            // The Guid is made here rather than by the database, and UpdateLevel, DeleteLevel and
            // GetLevel all find rows by it.
            var model = new TbLevel
            {
                Guid = Guid.NewGuid(),
                Key = key,
                Name = name,
                PointsLine = pointsLine
            };
            DB.TbLevel.Add(model);
            // SaveChanges commits the insert, and ResultModel then hands back the same object that
            // was added.
            DB.SaveChanges();
            res.Message = "等级新增成功";
            res.IsSuccess = true;
            res.ResultModel = model;
            return res;
        }

        /// <summary>
        /// 修改等级
        /// </summary>
        /// <param name="guid">标识</param>
        /// <param name="name">等级名称</param>
        /// <param name="pointsLine">积分线</param>
        /// <returns>通用返回值</returns>
        public BLLResult<TbLevel> UpdateLevel(Guid guid, string name, int pointsLine)
        {
            var res = new BLLResult<TbLevel>();
            // SingleOrDefault gives null for an unknown Guid and throws if more than one row
            // shares it.
            var model = DB.TbLevel.SingleOrDefault(w => w.Guid == guid);
            if (model == null)
            {
                res.Message = "等级没有找到";
                return res;
            }
            // Key cannot be changed here. The name must not be blank and must not belong to
            // another row; saving a level under its own current name passes because its own Guid
            // is excluded.
            if (string.IsNullOrWhiteSpace(name) || DB.TbLevel.Count(w => w.Name == name && w.Guid != guid) > 0)
            {
                res.Message = "等级名称为空或重复，请重试";
                return res;
            }
            // The row fetched above is edited directly, and SaveChanges then writes Name and
            // PointsLine back.
            model.Name = name;
            model.PointsLine = pointsLine;
            DB.SaveChanges();
            res.Message = "等级修改成功";
            res.IsSuccess = true;
            res.ResultModel = model;
            return res;
        }

        /// <summary>
        /// 删除等级
        /// </summary>
        /// <param name="guid">标识</param>
        /// <returns>通用返回值</returns>
        public BLLResult<TbLevel> DeleteLevel(Guid guid)
        {
            var res = new BLLResult<TbLevel>();
            var model = DB.TbLevel.SingleOrDefault(w => w.Guid == guid);
            if (model == null)
            {
                res.Message = "等级不存在";
                return res;
            }
            // The removed object is still returned in ResultModel so the caller can report what
            // was deleted.
            DB.TbLevel.Remove(model);
            DB.SaveChanges();
            res.Message = "等级删除成功";
            res.IsSuccess = true;
            res.ResultModel = model;
            return res;
        }

        /// <summary>
        /// 查找等级
        /// </summary>
        /// <param name="guid">标识</param>
        /// <returns>通用返回值</returns>
        public BLLResult<TbLevel> GetLevel(Guid guid)
        {
            var res = new BLLResult<TbLevel>();
            // ResultModel holds the lookup result whether or not a row was found; null means the
            // Guid is unknown, and IsSuccess then stays false.
            res.ResultModel = DB.TbLevel.SingleOrDefault(w => w.Guid == guid);
            if (res.ResultModel == null)
            {
                res.Message = "等级未找到";
                return res;
            }
            res.IsSuccess = true;
            res.Message = "等级已找到";
            return res;
        }

        /// <summary>
        /// 查询全部等级（按积分线排序）
        /// </summary>
        /// <returns>通用返回值</returns>
        public BLLResult<List<TbLevel>> SelectLevel()
        {
            var res = new BLLResult<List<TbLevel>>();
            // Count() and ToList() each run this query, one for ListNumber and one for the rows.
            // An empty table gives ListNumber 0 and an empty list, with IsSuccess still true.
            var q = DB.TbLevel.OrderBy(w => w.PointsLine);
            res.ListNumber = q.Count();
            res.ResultModel = q.ToList();
            res.IsSuccess = true;
            res.Message = "等级列表查询完毕";
            return res;
        }
    }
}
