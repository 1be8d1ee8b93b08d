/*
 * Hashes passwords with a random 8-byte salt and PBKDF2-SHA256, and checks a typed password
 * against either that three-part form or the older two-part single-SHA256 form. Encode writes the
 * salt, the iteration count and the hash separated by colons. CheckPassword picks the hash routine
 * by the number of parts and reads the iteration count back from the stored string, so changing
 * Iterations does not invalidate existing hashes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CaldaBex.Common.Utils
{
    /// <summary>
    /// 密码工具（加盐 PBKDF2-SHA256 单向散列，保存为“盐:迭代次数:散列”；早先保存的“盐:散列”为一次 SHA256，仍可核对）
    /// </summary>
    public static class PasswordUtil
    {
        /// <summary>
        /// PBKDF2 迭代次数
        /// </summary>
        private const int Iterations = 10000;

        /// <summary>
        /// 密码加密
        /// </summary>
        public static string Encode(string pwd)
        {
            // The 8 salt bytes come from the cryptographic random generator.
            byte[] salt = new byte[8];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(salt);
            }
            // BitConverter gives dash-separated pairs such as "AB-01-..."; with the dashes
            // removed, 16 hex characters remain. The UTF-8 bytes of this hex text, not the raw
            // bytes, act as the salt.
            string saltHex = BitConverter.ToString(salt).Replace("-", "");
            return saltHex + ":" + Iterations + ":" + Hash(saltHex, pwd, Iterations);
        }

        /// <summary>
        /// 核对输入的密码与保存的密码
        /// </summary>
        public static bool CheckPassword(string stored, string pwd)
        {
            // An empty stored value or a null password is simply a mismatch.
            if (string.IsNullOrEmpty(stored) || pwd == null) { return false; }
            string[] parts = stored.Split(':');
            int iterations;
            if (parts.Length == 3)
            {
                // Three parts means salt, iteration count and PBKDF2 hash. An unparsable count
                // fails, and the hash comparison is exact, which is why both sides are uppercase
                // hex from BitConverter.
                return int.TryParse(parts[1], out iterations) && parts[2] == Hash(parts[0], pwd, iterations);
            }
            // Two parts means the older form, SHA256 over the salt text followed by the password;
            // any other number of parts returns false.
            return parts.Length == 2 && parts[1] == Hash(parts[0], pwd);
        }

        private static string Hash(string salt, string pwd, int iterations)
        {
            using (var kdf = new Rfc2898DeriveBytes(pwd, Encoding.UTF8.GetBytes(salt), iterations, HashAlgorithmName.SHA256))
            {
                // 32 derived bytes become 64 uppercase hex characters.
                return BitConverter.ToString(kdf.GetBytes(32)).Replace("-", "");
            }
        }

        private static string Hash(string salt, string pwd)
        {
            using (var sha = SHA256.Create())
            {
                // Salt and password are joined before hashing, so salt "AB" with password "pw"
                // hashes the text "ABpw".
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + pwd))).Replace("-", "");
            }
        }
    }
}
