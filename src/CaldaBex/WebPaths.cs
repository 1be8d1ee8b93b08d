/*
 * Builds absolute URLs for the site's home, admin and user routes from one base address captured
 * when the object is constructed. The base joins the current request's authority to the
 * application path and ends in a slash, so each route appends a relative segment such as
 * home/login directly. Fixed routes are read-only properties. Routes that take an identifier are
 * methods that add it as a further segment, and most fall back to the bare route when given null.
 */
using System;
using System.Web;
using CaldaBex.Common;
namespace CaldaBex
{
    public class WebPaths
    {
        /// <summary>
        /// Field initializer, so it runs once per instance and dereferences HttpContext.Current;
        /// constructing WebPaths with no current request throws a NullReferenceException.
        /// AppendTrailingSlash turns an application path of /app into /app/ and leaves the root /
        /// unchanged, so the base ends in one slash. The scheme is written as http rather than read
        /// from the request, and Authority carries the host plus any non-default port.
        /// </summary>
        string home = String.Format("http://{0}{1}", HttpContext.Current.Request.Url.Authority, VirtualPathUtility.AppendTrailingSlash(HttpContext.Current.Request.ApplicationPath));
        /// <summary>
        /// Base address with its trailing slash; every other URL here is this value plus a relative
        /// route.
        /// </summary>
        public string Home
        {
            get
            {
                return home;
            }
        }
        /// <summary>
        /// Getters rebuild their string on each read; the result stays stable because home does not
        /// change after construction.
        /// </summary>
        public string ValidateCodeImage
        {
            get
            {
                return String.Format("{0}home/validatecode", home);
            }
        }
        public string Reg
        {
            get
            {
                return String.Format("{0}home/reg", home);
            }
        }
        public string OtherLogin
        {
            get
            {
                return String.Format("{0}home/otherlogin", home);
            }
        }
        public string Login
        {
            get
            {
                return String.Format("{0}home/login", home);
            }
        }
        public string FindPwd
        {
            get
            {
                return String.Format("{0}home/findpwd", home);
            }
        }
        /// <summary>
        /// The argument is inserted as String.Format renders it, with no URL encoding here, so
        /// spaces or slashes in a name enter the path unchanged. For example, Tag("news") yields
        /// the base followed by home/tag/news, while Tag(null) yields the bare home/tag.
        /// </summary>
        public string Tag(object name)
        {
            if (name == null)
            {
                return String.Format("{0}home/tag", home);
            }
            else
            {
                return String.Format("{0}home/tag/{1}", home, name);
            }
        }
        public string Exit
        {
            get
            {
                return String.Format("{0}home/exit", home);
            }
        }
        /// <summary>
        /// Same null-or-segment rule as Tag: null gives the bare topic route, otherwise the guid's
        /// text follows a slash.
        /// </summary>
        public string Topic(object guid)
        {
            if (guid == null)
            {
                return String.Format("{0}home/topic", home);
            }
            else
            {
                return String.Format("{0}home/topic/{1}", home, guid);
            }
        }
        /// <summary>
        /// A non-null par is appended as formatted, so Page(3) gives the base followed by
        /// home/page/3.
        /// </summary>
        public string Page(object par)
        {
            if (par == null)
            {
                return String.Format("{0}home/page", home);
            }
            else
            {
                return String.Format("{0}home/page/{1}", home, par);
            }
        }
        /// <summary>
        /// As with Page, a non-null par follows home/class/, and null returns the bare class route.
        /// </summary>
        public string Class(object par)
        {
            if (par == null)
            {
                return String.Format("{0}home/class", home);
            }
            else
            {
                return String.Format("{0}home/class/{1}", home, par);
            }
        }
        /// <summary>
        /// Admin routes share the same base but sit under admin/ instead of home/.
        /// </summary>
        public string AdminLogin
        {
            get
            {
                return String.Format("{0}admin/login", home);
            }
        }
        public string AdminClass
        {
            get
            {
                return String.Format("{0}admin/class", home);
            }
        }
        public string AdminLevel
        {
            get
            {
                return String.Format("{0}admin/level", home);
            }
        }
        public string AdminTag
        {
            get
            {
                return String.Format("{0}admin/tag", home);
            }
        }
        public string AdminFilter
        {
            get
            {
                return String.Format("{0}admin/filter", home);
            }
        }
        public string AdminUserList
        {
            get
            {
                return String.Format("{0}admin/userlist", home);
            }
        }
        public string AdminUserPost
        {
            get
            {
                return String.Format("{0}admin/userpost", home);
            }
        }
        public string AdminTopicList
        {
            get
            {
                return String.Format("{0}admin/topiclist", home);
            }
        }
        /// <summary>
        /// Null returns the bare admin/topicpost route; any other value, an empty string included,
        /// is appended after a slash.
        /// </summary>
        public string AdminTopicPost(object guid)
        {
            if (guid == null)
            {
                return String.Format("{0}admin/topicpost", home);
            }
            else
            {
                return String.Format("{0}admin/topicpost/{1}", home, guid);
            }
        }
        public string AdminPageList
        {
            get
            {
                return String.Format("{0}admin/pagelist", home);
            }
        }
        public string AdminPagePost(object guid)
        {
            if (guid == null)
            {
                return String.Format("{0}admin/pagepost", home);
            }
            else
            {
                return String.Format("{0}admin/pagepost/{1}", home, guid);
            }
        }
        public string AdminSetting
        {
            get
            {
                return String.Format("{0}admin/setting", home);
            }
        }
        public string AdminTheme
        {
            get
            {
                return String.Format("{0}admin/theme", home);
            }
        }
        public string AdminHtmlBlock
        {
            get
            {
                return String.Format("{0}admin/htmlblock", home);
            }
        }
        public string AdminExecuteSql
        {
            get
            {
                return String.Format("{0}admin/executesql", home);
            }
        }
        /// <summary>
        /// User routes sit under user/ with the same base.
        /// </summary>
        public string UserHome
        {
            get
            {
                return String.Format("{0}user/home", home);
            }
        }
        public string UserPassword
        {
            get
            {
                return String.Format("{0}user/password", home);
            }
        }
        public string UserFav
        {
            get
            {
                return String.Format("{0}user/fav", home);
            }
        }
        public string UserRemind
        {
            get
            {
                return String.Format("{0}user/remind", home);
            }
        }
        public string UserRemindRead
        {
            get
            {
                return String.Format("{0}user/remindread", home);
            }
        }
        public string UserTopicList
        {
            get
            {
                return String.Format("{0}user/topiclist", home);
            }
        }
        public string UserTopicPost(object guid)
        {
            if (guid == null)
            {
                return String.Format("{0}user/topicpost", home);
            }
            else
            {
                return String.Format("{0}user/topicpost/{1}", home, guid);
            }
        }
        /// <summary>
        /// Same null-or-segment pattern as UserTopicPost, under user/topicbuy.
        /// </summary>
        public string UserTopicBuy(object guid)
        {
            if (guid == null)
            {
                return String.Format("{0}user/topicbuy", home);
            }
            else
            {
                return String.Format("{0}user/topicbuy/{1}", home, guid);
            }
        }
        /// <summary>
        /// Unlike the other identifier methods this has no null branch: String.Format renders null
        /// as empty, so UserReviewPost(null) ends in user/reviewpost/ with a trailing slash.
        /// </summary>
        public string UserReviewPost(object guid)
        {
            return String.Format("{0}user/reviewpost/{1}", home, guid);
        }
        /// <summary>
        /// Fixed route with no identifier segment, unlike UserReviewPost.
        /// </summary>
        public string UserReviewPostJson
        {
            get
            {
                return String.Format("{0}user/reviewpostjson", home);
            }
        }
    }
}
