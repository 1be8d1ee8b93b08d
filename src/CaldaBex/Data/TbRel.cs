/*
 * Links two users through UserGuid and RelUserGuid, with add and last-change times, an IsStar flag
 * and a TbUser reference. The ids and the reference are independent fields, so setting one does
 * not update the other.
 */
using System;

namespace CaldaBex.Data
{
    public class TbRel
    {
        private Guid _guid;
        private Guid _userGuid;
        private Guid _relUserGuid;
        private DateTime _addTime;
        private DateTime _lastTime;
        private bool _isStar;
        private TbUser _tbUser;
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        public Guid UserGuid
        {
            get { return _userGuid; }
            set { _userGuid = value; }
        }
        public Guid RelUserGuid
        {
            get { return _relUserGuid; }
            set { _relUserGuid = value; }
        }
        public DateTime AddTime
        {
            get { return _addTime; }
            set { _addTime = value; }
        }
        public DateTime LastTime
        {
            get { return _lastTime; }
            set { _lastTime = value; }
        }
        public bool IsStar
        {
            get { return _isStar; }
            set { _isStar = value; }
        }
        /// <summary>
        /// Virtual, so a subclass can override this property; it holds null until it is assigned.
        /// </summary>
        public virtual TbUser TbUser
        {
            get { return _tbUser; }
            set { _tbUser = value; }
        }
    }
}
