using CaldaBex.Data;
using System.Web;

namespace CaldaBex.Models {
    /// <summary>
    /// 公用内容页Model
    /// </summary>
    public class _ModelBase {

        /// <summary>
        /// 全局
        /// </summary>
        public M_Global Global { get; set; }
    }
}
