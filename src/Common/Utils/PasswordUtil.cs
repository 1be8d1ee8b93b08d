using System;
using System.Security.Cryptography;
using System.Text;

namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// 密码工具（加盐 SHA256 单向散列，保存为“盐:散列”）
    /// </summary>
    public static class PasswordUtil
    {
        /// <summary>
        /// 密码加密
        /// </summary>
        public static string Encode(string pwd)
        {
            byte[] salt = new byte[8];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(salt);
            }
            string saltHex = BitConverter.ToString(salt).Replace("-", "");
            return saltHex + ":" + Hash(saltHex, pwd);
        }

        /// <summary>
        /// 核对输入的密码与保存的密码
        /// </summary>
        public static bool CheckPassword(string stored, string pwd)
        {
            if (string.IsNullOrEmpty(stored) || pwd == null) { return false; }
            string[] parts = stored.Split(':');
            return parts.Length == 2 && parts[1] == Hash(parts[0], pwd);
        }

        private static string Hash(string salt, string pwd)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + pwd))).Replace("-", "");
            }
        }
    }
}
