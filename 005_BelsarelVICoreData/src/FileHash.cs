/*
 * Turns a file's contents into an uppercase hexadecimal SHA-256 string by reading the whole file
 * into memory, hashing the bytes and formatting each byte of the hash.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Belsarel.VI.Core.Data
{
    /// <summary>
    /// ファイルのハッシュを計算するクラスです。
    /// </summary>
    public static class FileHash
    {
        #region Method

        /// <summary>
        /// ファイルのハッシュ値を作成します。
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <returns>ファイルのハッシュ値</returns>
        public static string Create(string filePath)
        {
            // Exceptions from File.ReadAllBytes, such as for a missing file, reach the caller
            // unchanged.
            return BytesToHash(File.ReadAllBytes(filePath));
        }

        #endregion

        #region PrivateMethod

        /// <summary>
        /// 指定のバイト配列からハッシュ値を作成します。
        /// </summary>
        /// <param name="buffer">バイト配列</param>
        /// <returns>ハッシュ値</returns>
        private static string BytesToHash(byte[] buffer)
        {
            // The using block disposes the hash object once the text has been built.
            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(buffer);
                return BytesToText(hash);
            }
        }

        /// <summary>
        /// バイトデータを文字列に変換します。
        /// </summary>
        /// <param name="bytes">バイトデータ</param>
        /// <returns>文字列</returns>
        private static string BytesToText(IEnumerable<byte> bytes)
        {
            var text = new StringBuilder();

            foreach (var b in bytes)
            {
                // X2 writes every byte as exactly two uppercase hex digits, e.g. 0x0A becomes
                // "0A", so the 32-byte SHA-256 hash always yields 64 characters.
                text.Append(b.ToString("X2", System.Globalization.CultureInfo.CurrentCulture));
            }

            return text.ToString();
        }

        #endregion PrivateMethod
    }
}
