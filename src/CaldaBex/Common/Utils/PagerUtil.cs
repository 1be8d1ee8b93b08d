/*
 * Builds the HTML pager shown under lists. It works out the page count from a total and a page
 * size, clamps the current page into range, then writes the summary text, first and previous
 * links, up to eleven numbered links around the current page, and next and last links. urlFormat
 * must contain {0}, which is replaced by each target page number.
 */
using System.Text;

namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// 分页工具
    /// </summary>
    public class PagerUtil
    {
        /// <summary>
        /// 生成分页链接
        /// </summary>
        /// <param name="listNumber">记录总数</param>
        /// <param name="pageCurr">当前页</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="urlFormat">链接格式，{0} 为页码</param>
        /// <returns>分页 HTML</returns>
        public string Make(int listNumber, int pageCurr, int pageSize, string urlFormat)
        {
            // Ceiling division: 25 records at 10 per page gives (25+9)/10 = 3 pages; a pageSize of
            // 0 or less counts as one page.
            int pageCount = pageSize > 0 ? (listNumber + pageSize - 1) / pageSize : 1;
            // No records gives 0 pages, which is raised to 1 so the label reads 1/1.
            if (pageCount < 1) { pageCount = 1; }
            if (pageCurr < 1) { pageCurr = 1; }
            // pageCurr is clamped into 1..pageCount, so asking for page 7 of 3 shows page 3.
            if (pageCurr > pageCount) { pageCurr = pageCount; }

            var sb = new StringBuilder();
            // listNumber is printed as given; tests match the text "共 N 条 第 1/M 页".
            sb.AppendFormat("<div class=\"pager\">共 {0} 条 第 {1}/{2} 页 ", listNumber, pageCurr, pageCount);
            if (pageCurr > 1)
            {
                // A plain Replace of "{0}" is used rather than string.Format, so other braces in
                // the URL are left alone.
                sb.AppendFormat("<a href=\"{0}\">首页</a> <a href=\"{1}\">上一页</a> ", urlFormat.Replace("{0}", "1"), urlFormat.Replace("{0}", (pageCurr - 1).ToString()));
            }
            // Five pages either side of the current one, cut at 1 and at pageCount; page 8 of 20
            // shows links 3 to 13.
            for (int i = System.Math.Max(1, pageCurr - 5); i <= System.Math.Min(pageCount, pageCurr + 5); i++)
            {
                if (i == pageCurr)
                {
                    // The current page is bold text, not a link.
                    sb.AppendFormat("<strong>{0}</strong> ", i);
                }
                else
                {
                    sb.AppendFormat("<a href=\"{0}\">{1}</a> ", urlFormat.Replace("{0}", i.ToString()), i);
                }
            }
            // Next and last appear only before the last page, in the same way that first and
            // previous appear only after page 1.
            if (pageCurr < pageCount)
            {
                sb.AppendFormat("<a href=\"{0}\">下一页</a> <a href=\"{1}\">末页</a>", urlFormat.Replace("{0}", (pageCurr + 1).ToString()), urlFormat.Replace("{0}", pageCount.ToString()));
            }
            sb.Append("</div>");
            return sb.ToString();
        }
    }
}
