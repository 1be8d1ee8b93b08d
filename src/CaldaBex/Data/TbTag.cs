/*
 * Describes a tag with a Name, a PostCount counter, an IsSys flag, a Sorting number and an
 * optional class link. ClassGuid is a nullable Guid, so a tag may belong to no class. TbClass is a
 * separate reference that is not kept in step with ClassGuid.
 */
using System;

namespace CaldaBex.Data
{
    public class TbTag
    {
        private Guid _guid;
        private string _name;
        /// <summary>
        /// PostCount is a plain int; nothing here changes it when posts are added or removed.
        /// </summary>
        private int _postCount;
        private bool _isSys;
        private int _sorting;
        private Guid? _classGuid;
        private TbClass _tbClass;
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
        public int PostCount
        {
            get { return _postCount; }
            set { _postCount = value; }
        }
        public bool IsSys
        {
            get { return _isSys; }
            set { _isSys = value; }
        }
        public int Sorting
        {
            get { return _sorting; }
            set { _sorting = value; }
        }
        public Guid? ClassGuid
        {
            get { return _classGuid; }
            set { _classGuid = value; }
        }

        public virtual TbClass TbClass
        {
            get { return _tbClass; }
            set { _tbClass = value; }
        }
    }
}
