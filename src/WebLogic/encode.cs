/*
 * Converts text to and from UTF-8 Base64, and encrypts or decrypts it with DES, carrying the
 * ciphertext as Base64. Encrypt and Decrypt each take the first eight characters of the given key
 * string, store their UTF-8 bytes in the shared static key field and pair them with the fixed IV.
 * The provider's defaults (CBC mode, PKCS7 padding) apply.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;

namespace WebLogic
{
    public class encode
    {
        /// <summary>
        /// Encrypt and Decrypt overwrite this field on every call before they use it, so its
        /// initial contents never reach the cipher.
        /// </summary>
        public static byte[] key = {};
        public static byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };

        //StringUtility, Encode in base64
        public static string b64encode(string StrEncode)
        {
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(StrEncode));
        }

        //StringUtility, Decode from Base64
        public static string b64decode(string StrDecode)
        {
            String res = "";
            res = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(StrDecode));
            // The decoded text is also URL-decoded, so '+' becomes a space and %xx sequences
            // become characters. b64encode does no URL-encoding, so a round trip of "a+b" comes
            // back as "a b".
            res = HttpUtility.UrlDecode(res);

            return res;
        }

        public static string Decrypt(string stringToDecrypt, string sEncryptionKey)
        {
            string sResult = "";
            byte[] inputByteArray = new byte[stringToDecrypt.Length + 1];
            try
            {
                // Substring throws when the key is null or shorter than eight characters, and the
                // catch turns that into a null result. Non-ASCII characters give more than eight
                // bytes, which CreateDecryptor rejects.
                key = System.Text.Encoding.UTF8.GetBytes(sEncryptionKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                inputByteArray = Convert.FromBase64String(stringToDecrypt);
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock strips the padding and throws when the key, IV or data don't
                // fit, which also ends in null.
                cs.FlushFinalBlock();
                System.Text.Encoding encoding = System.Text.Encoding.UTF8;
                sResult = encoding.GetString(ms.ToArray());
            }
            catch (System.Exception)
            {
                return null;
            }
            return sResult;
        }

        public static string Encrypt(string stringToEncrypt, string SEncryptionKey)
        {
            string sResult = "";
            try
            {
                key = System.Text.Encoding.UTF8.GetBytes(SEncryptionKey.Substring(0, 8));
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.UTF8.GetBytes(stringToEncrypt);
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(key, IV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                sResult = Convert.ToBase64String(ms.ToArray());
            }
            catch
            {
            }
            // Stays empty if any step failed, so Encrypt reports failure as "" where Decrypt
            // returns null.
            return sResult;
        }
    }
}
