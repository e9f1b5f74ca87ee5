/*
 * Encrypts and decrypts strings with AES in CBC mode under a key derived from a password via
 * scrypt, storing the ciphertext as lowercase hex. Encrypt and Decrypt both call GetHashKeys, so
 * one password yields the same key and IV in both directions. Decrypt turns the hex back into
 * bytes with StringToByteArray before reading through the CryptoStream.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Mono.Unix;
using Newtonsoft.Json;
using System.IO;

namespace Briredex.Updater.Common.ProxySettingsHelper
{
    public class CryptoService
    {
        public static string Encrypt(string text, string password)
        {
            // Empty text or an empty password is rejected with ArgumentNullException, the same as
            // null.
            if (string.IsNullOrEmpty(text)) throw new ArgumentNullException("text");
            if (string.IsNullOrEmpty(password)) throw new ArgumentNullException("password");

            byte[] encrypted;
            // Create a new AesManaged.    
            using (Aes aes = Aes.Create())
            {
                byte[][] keys = GetHashKeys(password);
                // Create encryptor    
                aes.KeySize = 192;
                aes.Mode = CipherMode.CBC;
                aes.Key = keys[0];
                aes.IV = keys[1];

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                // Create MemoryStream    
                using (MemoryStream ms = new MemoryStream())
                {
                    // Create crypto stream using the CryptoStream class. This class is the key to encryption    
                    // and encrypts and decrypts data from any given stream. In this case, we will pass a memory stream    
                    // to encrypt    
                    using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        // Create StreamWriter and write data to a stream    
                        using (StreamWriter sw = new StreamWriter(cs))
                            sw.Write(text);
                        // The array is read only after the StreamWriter is disposed, which also
                        // closes the CryptoStream and writes the final padded block; reading
                        // earlier would miss that block.
                        encrypted = ms.ToArray();
                    }
                }
            }
            // Return encrypted data    
            return BitConverter.ToString(encrypted).Replace("-", "").ToLower();
        }

        public static string Decrypt(string text, string password)
        {
            if (string.IsNullOrEmpty(text)) throw new ArgumentNullException("text");
            if (string.IsNullOrEmpty(password)) throw new ArgumentNullException("password");

            string plaintext = null;


            // Create AesManaged    
            using (Aes aes = Aes.Create())
            {

                byte[][] keys = GetHashKeys(password);

                // Create a decryptor    
                aes.KeySize = 192;
                aes.Mode = CipherMode.CBC;
                aes.Key = keys[0];
                aes.IV = keys[1];

                // The key, IV and mode must match the ones Encrypt used; a different password
                // typically ends in a CryptographicException from invalid padding.
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                // Create the streams used for decryption.    
                using (MemoryStream ms = new MemoryStream(StringToByteArray(text)))
                {
                    // Create crypto stream    
                    using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        // Read crypto stream    
                        using (StreamReader reader = new StreamReader(cs))
                            plaintext = reader.ReadToEnd();
                    }
                }
            }

            return plaintext;
        }

        /// <summary>
        /// Parses the two hex digits at each even index, so "a1ff" gives {0xA1, 0xFF}; an
        /// odd-length string throws because the last Substring runs past the end.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Index 0 holds the key and index 1 the IV. Every input except the password is fixed, so
        /// the key depends only on the password, which lets Decrypt rebuild the key Encrypt used.
        /// </summary>
        private static byte[][] GetHashKeys(string key)
        {
            byte[][] result = new byte[2][];
            Encoding enc = Encoding.UTF8;

            byte[] rawKey = enc.GetBytes(key);
            byte[] rawIV = enc.GetBytes("salt");

            // The final argument, 24, is the output length in bytes, giving the 192-bit key.
            result[0] = ScryptEncoder.CryptoScrypt(rawKey, rawIV, 16384, 8, 1, 24);
            result[1] = new byte[16];
            return result;
        }
    }
}
