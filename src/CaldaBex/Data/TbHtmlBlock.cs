/*
 * Carries a named block of text in Code, keyed by Guid, with the time of its last post; each
 * property passes values straight to its field with no validation.
 */
using System;

namespace CaldaBex.Data
{
    public class TbHtmlBlock
    {
        private Guid _guid;
        private string _name;
        private string _code;
        private DateTime _lastPost;
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }
        public DateTime LastPost
        {
            get { return _lastPost; }
            set { _lastPost = value; }
        }
    }
}
