/*
 * Describes one level with a Guid id, a string Key, a Name and an integer PointsLine; the class
 * stores these values and enforces no ordering or range.
 */
using System;

namespace CaldaBex.Data
{
    public class TbLevel
    {
        private Guid _guid;
        private string _key;
        private string _name;
        private int _pointsLine;
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }
        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// PointsLine is a plain int with no range check, so negative values, or values out of
        /// order with other levels, are accepted as given.
        /// </summary>
        public int PointsLine
        {
            get { return _pointsLine; }
            set { _pointsLine = value; }
        }
    }
}
