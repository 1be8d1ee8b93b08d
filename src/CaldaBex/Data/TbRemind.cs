/*
 * Stores a notice addressed to the user in ToUserGuid: its Message text, a Url, a post time, an
 * IsNew flag and a TbUser reference. Values are held exactly as set, and nothing here clears IsNew
 * or fills PostTime.
 */
using System;

namespace CaldaBex.Data
{
    public class TbRemind
    {
        private Guid _guid;
        private Guid _toUserGuid;
        private DateTime _postTime;
        private string _message;
        private string _url;
        private bool _isNew;
        private TbUser _tbUser;
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public Guid ToUserGuid
        {
            get { return _toUserGuid; }
            set { _toUserGuid = value; }
        }
        public DateTime PostTime
        {
            get { return _postTime; }
            set { _postTime = value; }
        }
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
        public bool IsNew
        {
            get { return _isNew; }
            set { _isNew = value; }
        }

        /// <summary>
        /// Starts null and is not kept in step with ToUserGuid, so assigning one leaves the other
        /// unchanged.
        /// </summary>
        public virtual TbUser TbUser
        {
            get { return _tbUser; }
            set { _tbUser = value; }
        }
    }
}
