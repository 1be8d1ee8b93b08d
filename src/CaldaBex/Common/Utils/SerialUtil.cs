/*
 * Builds random strings by drawing cryptographically random bytes and mapping each one onto a
 * fixed alphabet.
 */
using System.Security.Cryptography;
using System.Text;

namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// 序列号工具
    /// </summary>
    public static class SerialUtil
    {
        /// <summary>
        /// The alphabet the random bytes index into; its length is the modulus used below.
        /// </summary>
        private const string Chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789";

        /// <summary>
        /// 生成指定长度的随机字符串
        /// </summary>
        public static string GetRandom(int length)
        {
            // A length of 0 gives an empty string, and a negative length throws when the array is
            // created.
            byte[] bytes = new byte[length];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            var sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                // Each byte picks one character by its remainder; with this 56-character alphabet,
                // a byte of 200 picks index 32.
                sb.Append(Chars[b % Chars.Length]);
            }
            return sb.ToString();
        }
    }
}
