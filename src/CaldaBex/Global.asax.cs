/*
 * Sets up the MVC application once at start: it registers areas, adds a global
 * HandleErrorAttribute, skips .axd handler requests and maps a single unnamed route. The error
 * handler drops errors whose innermost cause is a thread abort, and the other event handlers are
 * empty.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace CaldaBex {
    public class Global : System.Web.HttpApplication  {

        protected void Application_Start(object sender, EventArgs e) {

            //注册区域
            AreaRegistration.RegisterAllAreas();
            //注册过滤
            GlobalFilters.Filters.Add(new HandleErrorAttribute());

            //忽略axd资源请求
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            //连接映射（重写规则）
            RouteTable.Routes.MapRoute(
                null,                                                   // 路由名称为null
                "{controller}/{action}/{par}",                          // URL 带参数 参数必须对应
                new { controller = "Home", action = "Index", par = UrlParameter.Optional }  // 参数默认值
                );
        }

        protected void Session_Start(object sender, EventArgs e) {
        }

        protected void Application_BeginRequest(object sender, EventArgs e) {
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e) {
        }

        protected void Application_Error(object sender, EventArgs e) {
            //Mono 下构造函数里的 Response.Redirect 结束请求时，MVC 把 ThreadAbortException 包装为错误；清除错误，保留跳转
            if(Server.GetLastError().GetBaseException() is System.Threading.ThreadAbortException) {
                Server.ClearError();
            }
        }

        protected void Session_End(object sender, EventArgs e) {
        }

        protected void Application_End(object sender, EventArgs e) {
        }
    }
}
