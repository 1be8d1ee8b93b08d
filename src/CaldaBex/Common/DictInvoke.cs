using System.Collections.Generic;
using CaldaBex.Data;

namespace CaldaBex.Common
{
    /// <summary>
    /// 静态字典调用类
    /// </summary>
    public static class DictInvoke
    {
        /// <summary>
        /// 标签静态列表（为 null 时由 Controller 重新加载）
        /// </summary>
        public static List<TbTag> TagsDic;
    }
}
