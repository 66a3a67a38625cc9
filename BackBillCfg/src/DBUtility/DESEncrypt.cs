/*
 * Encrypts and decrypts text with DES, turning the ciphertext into an uppercase hex string and
 * back, using either the built-in key or a supplied one. Text becomes bytes through the system's
 * default code page, so a value decrypts to the same text only under the same code page. The same
 * eight characters serve as both key and IV, so both sides must use the same key string.
 */
using System;
using System.Text;
using System.Security.Cryptography;
namespace DBUtility
{
    public class DESEncrypt
    {
        /// <summary>
        /// Must be exactly 8 ASCII characters, because it is used as both the 8-byte DES key and
        /// the IV.
        /// </summary>
        private static string DKey = "CHANGEME"; //length=8
        /// <summary>
        /// 加密
        /// </summary>
        public static string Encrypt(string Text)
        {
            return Encrypt(Text, DESEncrypt.DKey);
        }
        public static string Encrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray;
            inputByteArray = Encoding.Default.GetBytes(Text);
            // DES needs an 8-byte key and IV, so a key whose ASCII form is not 8 bytes makes these
            // assignments throw.
            des.Key = Encoding.ASCII.GetBytes(sKey);
            des.IV = Encoding.ASCII.GetBytes(sKey);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // Flushing writes the padded last block; without it the output lacks its final bytes.
            // For example, 5 input bytes become 8 output bytes and 16 hex characters.
            cs.FlushFinalBlock();

            StringBuilder ret = new StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                // Two uppercase hex digits per byte, so byte 10 becomes "0A".
                ret.AppendFormat("{0:X2}", b);
            }
            return ret.ToString();
        }

        /// <summary>
        /// 解密
        /// </summary>
        public static string Decrypt(string Text)
        {
            return Decrypt(Text, DESEncrypt.DKey);
        }
        public static string Decrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            int len;
            // Each byte came from two hex characters, so "0A1F" gives 2 bytes. An odd trailing
            // character is ignored, and a pair that is not hex makes Convert throw.
            len = Text.Length / 2;
            byte[] inputByteArray = new byte[len];
            int x, i;
            for (x = 0; x < len; x++)
            {
                i = Convert.ToInt32(Text.Substring(x * 2, 2), 16);
                inputByteArray[x] = (byte)i;
            }
            des.Key = Encoding.ASCII.GetBytes(sKey);
            des.IV = Encoding.ASCII.GetBytes(sKey);
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            // Decodes with the same default code page that Encrypt used to encode.
            return Encoding.Default.GetString(ms.ToArray());
        }
    }
}
