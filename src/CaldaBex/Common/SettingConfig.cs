/*
 * Reads site settings stored as TbSetting entries keyed by enum name, turning the CfgValue text
 * into a string, an int or a bool. GetInt and GetBool both go through GetString, so a missing
 * entry and an unparsable value give the same 0 or false.
 */
using CaldaBex.Data;

namespace CaldaBex.Common
{
    /// <summary>
    /// 网站设置字典
    /// </summary>
    public class SettingConfig : DicBase<TbSetting>
    {
        /// <summary>
        /// 取得设置的字符串值，没有时为 null
        /// </summary>
        public string GetString(SettingConfigValue key)
        {
            // The lookup key is the enum member's name as text, so entries must be stored under
            // exactly that name.
            var s = Get(key.ToString());
            return s == null ? null : s.CfgValue;
        }

        /// <summary>
        /// 取得设置的整数值，没有或不是整数时为 0
        /// </summary>
        public int GetInt(SettingConfigValue key)
        {
            int value;
            // TryParse of null or of text such as "abc" leaves value at 0.
            int.TryParse(GetString(key), out value);
            return value;
        }

        /// <summary>
        /// 取得设置的布尔值，没有或不是布尔值时为 false
        /// </summary>
        public bool GetBool(SettingConfigValue key)
        {
            bool value;
            // bool.TryParse accepts "true" or "false" in any letter case; "on" or "1" gives false.
            bool.TryParse(GetString(key), out value);
            return value;
        }
    }
}
