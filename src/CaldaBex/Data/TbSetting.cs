/*
 * Holds one configuration entry. CfgKey identifies it and CfgValue carries its value as a string,
 * while CfgName and CfgIntro carry two further strings. The class has no Guid, and it neither
 * parses nor validates the value.
 */
namespace CaldaBex.Data
{
    public class TbSetting
    {
        private string _cfgKey;
        private string _cfgValue;
        private string _cfgName;
        private string _cfgIntro;
        public string CfgKey
        {
            get { return _cfgKey; }
            set { _cfgKey = value; }
        }
        public string CfgValue
        {
            get { return _cfgValue; }
            set { _cfgValue = value; }
        }
        public string CfgName
        {
            get { return _cfgName; }
            set { _cfgName = value; }
        }
        public string CfgIntro
        {
            get { return _cfgIntro; }
            set { _cfgIntro = value; }
        }
    }
}
