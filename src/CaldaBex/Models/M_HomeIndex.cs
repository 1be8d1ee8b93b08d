/*
 * Carries a topic list, a prebuilt pager string and a search key for a view.
 */
using System.Collections.Generic;
using System.Web;
using CaldaBex.Data;
namespace CaldaBex.Models
{
    public class M_HomeIndex : _ModelBase
    {
        public List<TbTopic> TopicList { get; set; }
        public string Pager { get; set; }
        public string SearchKey { get; set; }
    }
}
