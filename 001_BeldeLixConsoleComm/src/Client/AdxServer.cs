using System;
using System.Text;

namespace BeldeLix.Console.Comm.Client
{
    /// <summary>
    /// Reply codes, encodings and stored password encoding of the admin server clients.
    /// </summary>
    public static class AdxServer
    {
        /// <summary>Reply of a request that ran.</summary>
        public const string CST_RESPONSE_OK = "OK";

        /// <summary>Reply of a job that failed.</summary>
        public const string CST_RESPONSE_NOK = "NOK";

        /// <summary>Name of the ISO-8859-1 encoding for PutFile/ReadFile.</summary>
        public const string ENCODING_ISO_8859_1 = "iso-8859-1";

        /// <summary>Name of the UTF-8 encoding for PutFile/ReadFile.</summary>
        public const string ENCODING_UTF_8 = "utf-8";

        private const string CST_CRYPT_PREFIX = "CRYPT:";
        private static readonly byte[] CST_CRYPT_KEY = Encoding.UTF8.GetBytes("BeldeLix.Console.Comm/passwd");

        /// <summary>
        /// Encodes a password for storage: "CRYPT:" then base64 of its UTF-8 bytes XORed with our key.
        /// </summary>
        public static string CryptPasswd(string pstrPlain)
        {
            return pstrPlain == null ? null : CST_CRYPT_PREFIX + Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(pstrPlain), CST_CRYPT_KEY));
        }

        /// <summary>
        /// Decodes a stored password; a value without the "CRYPT:" prefix is returned unchanged.
        /// </summary>
        public static string DecryptPasswd(string pstrValue)
        {
            if (pstrValue == null || !pstrValue.StartsWith(CST_CRYPT_PREFIX))
            {
                return pstrValue;
            }
            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(pstrValue.Substring(CST_CRYPT_PREFIX.Length)), CST_CRYPT_KEY));
        }

        /// <summary>
        /// Decodes a web server passphrase, encoded like a password with a key made of the host and the user id.
        /// </summary>
        public static string DecryptEncryptorWebServer(string pstrLocalhost, string pstrUserId, string pstrEncrypted)
        {
            string strValue = pstrEncrypted.StartsWith(CST_CRYPT_PREFIX) ? pstrEncrypted.Substring(CST_CRYPT_PREFIX.Length) : pstrEncrypted;
            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(strValue), Encoding.UTF8.GetBytes(pstrLocalhost + "/" + pstrUserId)));
        }

        private static byte[] Xor(byte[] pData, byte[] pKey)
        {
            byte[] result = new byte[pData.Length];
            for (int i = 0; i < pData.Length; i++)
            {
                result[i] = (byte)(pData[i] ^ pKey[i % pKey.Length]);
            }
            return result;
        }
    }
}
