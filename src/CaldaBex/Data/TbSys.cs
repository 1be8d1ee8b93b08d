/*
 * Holds a single integer Ver, stored and returned without any checks.
 */
namespace CaldaBex.Data
{
    public class TbSys
    {
        private int _ver;
        public int Ver
        {
            get { return _ver; }
            set { _ver = value; }
        }
    }
}
