/*
 * Represents one page: a Local string, a Title, a Content body, a Sorting number, a visibility
 * flag, and post and last-change times, keyed by Guid. Each property reads and writes its own
 * backing field directly, so the object keeps no rule between them, such as LastTime not falling
 * before PostTime.
 */
using System;

namespace CaldaBex.Data
{
    public class TbPage
    {
        private Guid _guid;
        private string _local;
        private string _title;
        private string _content;
        /// <summary>
        /// Sorting is an unconstrained int; ties and negative values are stored exactly as given.
        /// </summary>
        private int _sorting;
        private bool _isShow;
        private DateTime _postTime;
        private DateTime _lastTime;
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        public string Local
        {
            get { return _local; }
            set { _local = value; }
        }
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }
        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }
        public int Sorting
        {
            get { return _sorting; }
            set { _sorting = value; }
        }
        public bool IsShow
        {
            get { return _isShow; }
            set { _isShow = value; }
        }
        public DateTime PostTime
        {
            get { return _postTime; }
            set { _postTime = value; }
        }
        public DateTime LastTime
        {
            get { return _lastTime; }
            set { _lastTime = value; }
        }
    }
}
