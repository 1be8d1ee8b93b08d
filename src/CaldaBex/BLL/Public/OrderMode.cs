/*
 * Lists query sort orders, each fixed to an explicit integer from 0 to 4.
 */
using System.Web;
namespace CaldaBex.BLL
{
    /// <summary>
    /// 查询排序模式
    /// </summary>
    public enum OrderMode
    {
        New = 0,
        Old = 1,
        Last = 2,
        SortAsc = 3,
        SortDesc = 4,
    }
}
