/*
 * Carries one topic's view data: the topic, its reviews and buy records, neighbouring topics,
 * recent lists for its class and the site, and a pager string.
 */
using System.Collections.Generic;
using System.Web;
using CaldaBex.Data;
namespace CaldaBex.Models
{
    public class M_HomeTopic : _ModelBase
    {
        public TbTopic TopicInfo { get; set; }
        public List<TbBuyRecord> BuyRecordList { get; set; }
        public List<TbReview> ReviewList { get; set; }
        /// <summary>
        /// NeedBuy and HaveBuy are independent flags; nothing here keeps them consistent.
        /// </summary>
        public bool NeedBuy { get; set; }
        public bool HaveBuy { get; set; }
        public TbTopic PreviousInfo { get; set; }
        public TbTopic NextInfo { get; set; }
        public List<TbTopic> ClassNewList { get; set; }
        public List<TbTopic> GlobalNewList { get; set; }
        public string Pager { get; set; }
    }
}
