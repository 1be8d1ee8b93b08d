/*
 * Represents a posted topic: its class and author ids, title, body, post data, verify flag, reply
 * count and time, a FileImage string, a Tags string, and two prices, an int in points and a
 * decimal in golds. The constructor fills TbFav, TbReview and TbBuyRecord with empty HashSets, so
 * items can be added at once without a null check, though the setters can still replace or null
 * them. TbUser and TbClass start null.
 */
using System;
using System.Collections.Generic;

namespace CaldaBex.Data
{
    public class TbTopic
    {
        private Guid _guid;
        private Guid _classGuid;
        private Guid _userGuid;
        private string _topic;
        private string _content;
        private DateTime _postTime;
        private string _postIP;
        private bool _isVerify;
        /// <summary>
        /// ReplyCount is stored on its own and is not derived from TbReview.Count, so a topic with
        /// three reviews loaded can still report any value until it is set.
        /// </summary>
        private int _replyCount;
        private string _fileImage;
        private DateTime _replyTime;
        private string _tags;
        private int _pointsPrice;
        /// <summary>
        /// decimal keeps base-10 amounts exact, for example 0.1m + 0.2m equals 0.3m, which double
        /// does not guarantee.
        /// </summary>
        private decimal _goldsPrice;
        private ICollection<TbFav> _tbFav;
        private ICollection<TbReview> _tbReview;
        private TbUser _tbUser;
        private ICollection<TbBuyRecord> _tbBuyRecord;
        private TbClass _tbClass;

        /// <summary>
        /// TbReview overrides neither Equals nor GetHashCode, so its HashSet compares items by
        /// reference. Adding the same instance twice keeps one item, while two instances with equal
        /// Guids are both kept.
        /// </summary>
        public TbTopic()
        {
            TbFav = new HashSet<TbFav>();
            TbReview = new HashSet<TbReview>();
            TbBuyRecord = new HashSet<TbBuyRecord>();
        }

        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        public Guid ClassGuid
        {
            get { return _classGuid; }
            set { _classGuid = value; }
        }
        public Guid UserGuid
        {
            get { return _userGuid; }
            set { _userGuid = value; }
        }
        public string Topic
        {
            get { return _topic; }
            set { _topic = value; }
        }
        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }
        public DateTime PostTime
        {
            get { return _postTime; }
            set { _postTime = value; }
        }
        public string PostIP
        {
            get { return _postIP; }
            set { _postIP = value; }
        }
        public bool IsVerify
        {
            get { return _isVerify; }
            set { _isVerify = value; }
        }
        public int ReplyCount
        {
            get { return _replyCount; }
            set { _replyCount = value; }
        }
        public string FileImage
        {
            get { return _fileImage; }
            set { _fileImage = value; }
        }
        public DateTime ReplyTime
        {
            get { return _replyTime; }
            set { _replyTime = value; }
        }
        public string Tags
        {
            get { return _tags; }
            set { _tags = value; }
        }
        public int PointsPrice
        {
            get { return _pointsPrice; }
            set { _pointsPrice = value; }
        }

        public decimal GoldsPrice
        {
            get { return _goldsPrice; }
            set { _goldsPrice = value; }
        }

        public virtual ICollection<TbFav> TbFav
        {
            get { return _tbFav; }
            set { _tbFav = value; }
        }
        public virtual ICollection<TbReview> TbReview
        {
            get { return _tbReview; }
            set { _tbReview = value; }
        }
        public virtual TbUser TbUser
        {
            get { return _tbUser; }
            set { _tbUser = value; }
        }

        public virtual ICollection<TbBuyRecord> TbBuyRecord
        {
            get { return _tbBuyRecord; }
            set { _tbBuyRecord = value; }
        }

        public virtual TbClass TbClass
        {
            get { return _tbClass; }
            set { _tbClass = value; }
        }
    }
}
