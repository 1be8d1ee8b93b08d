/*
 * Holds one stored text entry with its Guid key, a creation time and a last-change time. Each
 * member is a plain field behind a get/set property, with no checks or defaults beyond the
 * language's.
 */
using System;

namespace CaldaBex.Data
{
    public class TbFilter
    {
        private Guid _guid;
        private string _text;
        /// <summary>
        /// Unset DateTime fields hold DateTime.MinValue, so a new instance reads as year one until
        /// AddTime and LastTime are assigned.
        /// </summary>
        private DateTime _addTime;
        private DateTime _lastTime;
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        public string Text
        {
            get { return _text; }
            set { _text = value; }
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
    }
}
