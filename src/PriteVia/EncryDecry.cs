/*
 * Turns text into Base64 AES-CBC ciphertext with PKCS7 padding and back, using UTF-8 for both the
 * text and the key strings. Decrypt_Custom is the entry point the launcher uses. It splits a
 * dotted token, takes the key and IV from its first segment, and hands the Base64-decoded second
 * segment to the byte-array Decrypt overload.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WinRemoteDesktop
{
    /// <summary>
    /// 加解密类
    /// </summary>
    public class EncryDecry
    {
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="encryptStr">待加密字符串</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        public string Encrypt(string encryptStr, string key)
        {
            // Assigning Key resets the key size to the UTF-8 byte length of key, so key must
            // encode to 16, 24 or 32 bytes or the setter throws CryptographicException. The IV is
            // a fixed array of 16 zero bytes, so Decrypt(string, string) with the same key
            // reverses this method.
            AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            aes.BlockSize = 128;
            aes.KeySize = 256;
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = new byte[16];
            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CBC;
            //加密
            var crypto = aes.CreateEncryptor(aes.Key, aes.IV);
            var crypto_byt = crypto.TransformFinalBlock(Encoding.UTF8.GetBytes(encryptStr), 0, Encoding.UTF8.GetBytes(encryptStr).Length);
            crypto.Dispose();
            return Convert.ToBase64String(crypto_byt);
        }

        public string Decrypt_Custom(string decryptData, string key)
        {
            // Expects "first.second": a string without a dot throws IndexOutOfRangeException when
            // index 1 is read, and any segments after the second are ignored. The first segment
            // must hold at least 32 characters or Substring throws. KEY is its first 32 characters
            // and IV its first 16, so for ASCII text they become a 32-byte AES-256 key and a
            // 16-byte IV that share the same leading bytes.
            string[] md5ALLEncrypt = decryptData.Split('.');
            string Encryption = md5ALLEncrypt[1];
            string MD5Encryption = md5ALLEncrypt[0];   
            string KEY = MD5Encryption.Substring(0, 32);
            string IV = MD5Encryption.Substring(0, 16);


            byte[] encryptedBytes = Convert.FromBase64String(Encryption);
            return this.Decrypt(encryptedBytes, KEY, IV);

        }
        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="decryptStr">待解密字符串</param>
        /// <param name="key">密钥</param>
        /// <returns></returns>
        public string Decrypt(string decryptStr, string key)
        {
            AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            aes.BlockSize = 128;
            aes.KeySize = 256;
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = new byte[16];
            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CBC;
            //解密
            var decrypto = aes.CreateDecryptor(aes.Key, aes.IV);
            var decrypto_byt = decrypto.TransformFinalBlock(Convert.FromBase64String(decryptStr), 0, Convert.FromBase64String(decryptStr).Length);
            decrypto.Dispose();
            return Encoding.UTF8.GetString(decrypto_byt);
        }

        public string Decrypt(byte[] decryptBytes, string key,string iv)
        {
            AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
            aes.BlockSize = 128;
            aes.KeySize = 256;
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = Encoding.UTF8.GetBytes(iv);
            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CBC;

            //解密
            var decrypto = aes.CreateDecryptor(aes.Key, aes.IV);
            var decrypto_byt = decrypto.TransformFinalBlock(decryptBytes, 0, decryptBytes.Length);
            decrypto.Dispose();

            return Encoding.UTF8.GetString(decrypto_byt);
        }
    }
}
