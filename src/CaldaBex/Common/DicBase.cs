/*
 * Keeps values in a private string-keyed dictionary; Set overwrites an existing entry, and Get
 * returns default(T) for a null or unknown key instead of throwing.
 */
using System.Collections.Generic;

namespace CaldaBex.Common
{
    /// <summary>
    /// 字典基类（按键存取）
    /// </summary>
    /// <typeparam name="T">值类型</typeparam>
    public class DicBase<T>
    {
        private Dictionary<string, T> _dic = new Dictionary<string, T>();

        /// <summary>
        /// 设置值，已存在时替换
        /// </summary>
        public void Set(string key, T value)
        {
            // Assigning through the indexer adds or replaces, so setting the same key twice keeps
            // the last value.
            _dic[key] = value;
        }

        /// <summary>
        /// 取得值，不存在时为默认值
        /// </summary>
        public T Get(string key)
        {
            T value;
            // The null check comes first because TryGetValue throws on a null key.
            return key != null && _dic.TryGetValue(key, out value) ? value : default(T);
        }
    }
}
