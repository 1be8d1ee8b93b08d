/*
 * Represents a user account: a login name and password string, last visit time and IP, nickname
 * and face file, email, verify and admin flags, an ApiSig string, a points balance and a decimal
 * golds balance, level key and name, identity fields, activity counters and a PostEnableTime. The
 * constructor starts all six related collections as empty HashSets, so callers can add to them
 * without a null check. Every value is a field behind a get/set property with no validation. The
 * counters and LevelName are stored values, not computed from the collections.
 */
using System;
using System.Collections.Generic;

namespace CaldaBex.Data
{
    public class TbUser
    {
        private Guid _guid;
        private string _username;
        private string _password;
        private DateTime _lastTime;
        private string _lastIP;
        private string _nickname;
        private string _fileFace;
        private string _email;
        private bool _isVerify;
        private bool _isAdmin;
        private string _apiSig;
        /// <summary>
        /// Points is an int, so it ranges from -2,147,483,648 to 2,147,483,647, and nothing here
        /// stops it going negative. Golds uses decimal, so sums such as 0.1m + 0.2m stay exactly
        /// 0.3m.
        /// </summary>
        private int _points;
        private decimal _golds;
        /// <summary>
        /// LevelKey and LevelName are separate stored strings; changing one leaves the other as it
        /// was.
        /// </summary>
        private string _levelKey;
        private string _levelName;
        private string _idCard;
        private string _realName;
        private string _mobile;
        private bool _isAuthen;
        /// <summary>
        /// TopicCount, ReplyCount and FavCount are independent of TbTopic, TbReview and TbFav. For
        /// example, a user with two loaded topics can still report a TopicCount of 0 until it is
        /// set.
        /// </summary>
        private int _topicCount;
        private int _replyCount;
        private int _favCount;
        /// <summary>
        /// PostEnableTime is DateTime.MinValue when never assigned, and the class never compares it
        /// with the current time.
        /// </summary>
        private DateTime _postEnableTime;
        private ICollection<TbRel> _tbRel;
        private ICollection<TbFav> _tbFav;
        private ICollection<TbReview> _tbReview;
        private ICollection<TbTopic> _tbTopic;
        private ICollection<TbBuyRecord> _tbBuyRecord;
        private ICollection<TbRemind> _tbRemind;

        /// <summary>
        /// Each new instance gets its own sets, so two freshly built users never share a
        /// collection; a later setter call may still swap in a shared or null one.
        /// </summary>
        public TbUser()
        {
            TbRel = new HashSet<TbRel>();
            TbFav = new HashSet<TbFav>();
            TbReview = new HashSet<TbReview>();
            TbTopic = new HashSet<TbTopic>();
            TbBuyRecord = new HashSet<TbBuyRecord>();
            TbRemind = new HashSet<TbRemind>();
        }

        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        public DateTime LastTime
        {
            get { return _lastTime; }
            set { _lastTime = value; }
        }
        public string LastIP
        {
            get { return _lastIP; }
            set { _lastIP = value; }
        }
        public string Nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }
        public string FileFace
        {
            get { return _fileFace; }
            set { _fileFace = value; }
        }
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
        public bool IsVerify
        {
            get { return _isVerify; }
            set { _isVerify = value; }
        }
        public bool IsAdmin
        {
            get { return _isAdmin; }
            set { _isAdmin = value; }
        }
        public string ApiSig
        {
            get { return _apiSig; }
            set { _apiSig = value; }
        }
        public int Points
        {
            get { return _points; }
            set { _points = value; }
        }

        public decimal Golds
        {
            get { return _golds; }
            set { _golds = value; }
        }

        public string LevelKey
        {
            get { return _levelKey; }
            set { _levelKey = value; }
        }

        public string LevelName
        {
            get { return _levelName; }
            set { _levelName = value; }
        }

        public string IDCard
        {
            get { return _idCard; }
            set { _idCard = value; }
        }

        public string RealName
        {
            get { return _realName; }
            set { _realName = value; }
        }

        public string Mobile
        {
            get { return _mobile; }
            set { _mobile = value; }
        }

        public bool IsAuthen
        {
            get { return _isAuthen; }
            set { _isAuthen = value; }
        }

        public int TopicCount
        {
            get { return _topicCount; }
            set { _topicCount = value; }
        }

        public int ReplyCount
        {
            get { return _replyCount; }
            set { _replyCount = value; }
        }

        public int FavCount
        {
            get { return _favCount; }
            set { _favCount = value; }
        }
        public DateTime PostEnableTime
        {
            get { return _postEnableTime; }
            set { _postEnableTime = value; }
        }

        public virtual ICollection<TbRel> TbRel
        {
            get { return _tbRel; }
            set { _tbRel = value; }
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

        public virtual ICollection<TbTopic> TbTopic
        {
            get { return _tbTopic; }
            set { _tbTopic = value; }
        }

        public virtual ICollection<TbBuyRecord> TbBuyRecord
        {
            get { return _tbBuyRecord; }
            set { _tbBuyRecord = value; }
        }

        public virtual ICollection<TbRemind> TbRemind
        {
            get { return _tbRemind; }
            set { _tbRemind = value; }
        }
    }
}
