// Stand-in for the workstation's crypto library: the login token is AES-encrypted with the
// workstation's shared key; a token that does not decrypt gives null.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace NovelCrypto
{
    public class NovelCrypto
    {
        private const string SharedKey = "NovelWorkstationLoginToken";

        /// <summary>
        /// 取密钥：keyStr 为空时使用工作站共享密钥
        /// </summary>
        public static byte[] GetKey(ref string keyStr)
        {
            if (string.IsNullOrEmpty(keyStr))
            {
                keyStr = SharedKey;
            }
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(keyStr));
            }
        }

        /// <summary>
        /// 加密：Base64(IV + 密文)
        /// </summary>
        public static string Encryption(string text, byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var data = Encoding.UTF8.GetBytes(text);
                        crypto.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        /// <summary>
        /// 解密；无法解密时返回 null
        /// </summary>
        public static string Decryption(string text, byte[] key)
        {
            try
            {
                var data = Convert.FromBase64String(text);
                using (var aes = Aes.Create())
                {
                    aes.Key = key;
                    var iv = new byte[16];
                    Array.Copy(data, iv, 16);
                    aes.IV = iv;
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        var plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentException)
            {
                return null;
            }
        }
    }
}
