/*
 * Carries one class's view data on top of _ModelBase: the class, its tags, topics and a prebuilt
 * pager string.
 */
using System.Collections.Generic;
using System.Web;
using CaldaBex.Data;
namespace CaldaBex.Models
{
    public class M_HomeClass : _ModelBase
    {
        public TbClass ClassInfo { get; set; }
        public List<TbTag> TagList { get; set; }
        public List<TbTopic> TopicList { get; set; }
        public string Pager { get; set; }
    }
}
