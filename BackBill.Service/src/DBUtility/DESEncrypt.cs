/*
 * Converts strings to and from DES ciphertext written as uppercase hex. Encrypt encodes the text
 * with Encoding.Default, the system ANSI code page, and encrypts it in the default CBC mode, using
 * the ASCII bytes of the key string as both key and IV. It then writes each output byte as two hex
 * digits, and Decrypt reverses every step. The one-argument overloads use DKey, and
 * DbHelper.LoadCfg decrypts its stored settings through them. DES needs an 8-byte key, so the key
 * string must be 8 ASCII characters or setting Key throws.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace DBUtility
{
    /// <summary>
    /// DES加密/解密类。
    /// </summary>
    public class DESEncrypt
    {
        public DESEncrypt() { }

        #region ========加密========

        #region 加密
        /// <summary>
        /// 加密方法
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        public static string Encrypt(string Text)
        {
            return Encrypt(Text, DKey);
        }
        #endregion

        #region 加密方法
        /// <summary>
        /// 加密方法
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="sKey">密钥</param>
        /// <returns></returns>
        public static string Encrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            byte[] inputByteArray = Encoding.Default.GetBytes(Text);

            des.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
            des.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

            MemoryStream ms = new MemoryStream();

            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);

            cs.Write(inputByteArray, 0, inputByteArray.Length);

            // FlushFinalBlock pads to a whole 8-byte block, so the output length is always a
            // multiple of 8. A 5-byte text gives 8 bytes (16 hex digits), and an 8-byte text gives
            // 16 bytes (32 hex digits).
            cs.FlushFinalBlock();

            StringBuilder sb = new StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                // X2 writes each byte as two uppercase hex digits, so 0x0A becomes "0A".
                sb.AppendFormat("{0:X2}", b);
            }
            return sb.ToString();
        }

        #endregion

        #endregion

        #region ========解密========

        #region 解密方法
        /// <summary>
        /// 解密方法
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        public static string Decrypt(string Text)
        {
            return Decrypt(Text, DKey);
        }

        #endregion

        #region 解密方法
        /// <summary>
        /// 解密方法
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string Decrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            int len;

            // Two hex digits make one byte. Example: "0A1F" gives len 2 and the bytes 0x0A and
            // 0x1F. With an odd length, the last digit is dropped.
            len = Text.Length / 2;

            byte[] inputByteArray = new byte[len];

            int x, i;

            for (x = 0; x < len; x++)
            {
                i = Convert.ToInt32(Text.Substring(x * 2, 2), 16);
                inputByteArray[x] = (byte)i;
            }

            des.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
            des.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

            MemoryStream ms = new MemoryStream();

            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);

            cs.Write(inputByteArray, 0, inputByteArray.Length);

            // Removes the padding. Input whose byte count is not a multiple of 8 throws
            // CryptographicException, and a wrong key usually does too, because the padding then
            // fails its check.
            cs.FlushFinalBlock();

            return Encoding.Default.GetString(ms.ToArray());
        }

        #endregion

        #endregion

        /// <summary>
        /// Key used by the one-argument Encrypt and Decrypt overloads.
        /// </summary>
        private static string DKey = "CHANGEME";
    }
}
