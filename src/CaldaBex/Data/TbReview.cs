/*
 * Models a reply tied to a topic by TopicGuid and to its author by UserGuid, with its text, post
 * time, poster IP string and an IsVerify flag. The TbTopic and TbUser references sit beside those
 * ids as separate fields, and keeping each id in step with its reference is left to callers. No
 * defaults are applied, so IsVerify starts false and PostTime starts at DateTime.MinValue.
 */
using System;

namespace CaldaBex.Data
{
    public class TbReview
    {
        private Guid _guid;
        private Guid _topicGuid;
        private Guid _userGuid;
        private string _content;
        private DateTime _postTime;
        /// <summary>
        /// PostIP is a free string, and no address format is checked.
        /// </summary>
        private string _postIP;
        private bool _isVerify;
        private TbTopic _tbTopic;
        private TbUser _tbUser;
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        public Guid TopicGuid
        {
            get { return _topicGuid; }
            set { _topicGuid = value; }
        }
        public Guid UserGuid
        {
            get { return _userGuid; }
            set { _userGuid = value; }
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

        public virtual TbTopic TbTopic
        {
            get { return _tbTopic; }
            set { _tbTopic = value; }
        }
        public virtual TbUser TbUser
        {
            get { return _tbUser; }
            set { _tbUser = value; }
        }
    }
}
