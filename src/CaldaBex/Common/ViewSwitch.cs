using System.Web;
using System.Web.Mvc;

namespace CaldaBex.Common {
	/// <summary>
	/// 视图操作权限
	/// </summary>
	public class ViewSwitch {

		/// <summary>
		/// 是否登录会员
		/// </summary>
		public bool IsLogin = false;

		/// <summary>
		/// 是否论坛管理员
		/// </summary>
		public bool IsAdmin = false;


	}

	
}
