namespace CaldaBex.BLL
{
    /// <summary>
    /// 业务逻辑通用返回值
    /// </summary>
    /// <typeparam name="T">结果实体类型</typeparam>
    public class BLLResult<T>
    {
        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 结果实体
        /// </summary>
        public T ResultModel { get; set; }

        /// <summary>
        /// 列表查询的记录总数（分页用）
        /// </summary>
        public int ListNumber { get; set; }
    }
}
