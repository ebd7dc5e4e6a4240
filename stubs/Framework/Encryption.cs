// Stand-in for the maker's CORE.Encryption library, which no registry serves: the TK5 text form of
// stored secrets and the encrypted journal file format, as Norneno.SyncSide calls them.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CORE.Encryption
{
    public static class TK5Cryptography
    {
        private const string Prefix = "TK5:";

        /// <summary>
        /// "TK5:" followed by Base64 of UTF-8 text gives that text; any other text, and null, come
        /// back unchanged.
        /// </summary>
        public static string DecodeString(string text)
        {
            if (text == null || !text.StartsWith(Prefix))
                return text;

            return Encoding.UTF8.GetString(Convert.FromBase64String(text.Substring(Prefix.Length)));
        }

        internal static string EncodeString(string text)
        {
            return Prefix + Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }

    /// <summary>
    /// AES-CBC with the given key and IV; the file holds the HMAC-SHA512 of the cipher text, keyed
    /// with the same key, and then the cipher text.
    /// </summary>
    public static class AESHMAC512
    {
        private const int MacLength = 64;

        public static void SaveEncryptedFile(string filePath, byte[] bytes, byte[] iv, byte[] key)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(key, iv))
            {
                var cipher = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);
                File.WriteAllBytes(filePath, Mac(cipher, key).Concat(cipher).ToArray());
            }
        }

        public static void SaveDecryptedFile(string filePath, byte[] bytes, byte[] iv, byte[] key)
        {
            var cipher = bytes.Skip(MacLength).ToArray();
            if (bytes.Length < MacLength || !Mac(cipher, key).SequenceEqual(bytes.Take(MacLength)))
                throw new CryptographicException("The file's HMAC does not match: it was changed, or made with another key.");

            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(key, iv))
            {
                File.WriteAllBytes(filePath, decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static byte[] Mac(byte[] cipher, byte[] key)
        {
            using (var hmac = new HMACSHA512(key))
                return hmac.ComputeHash(cipher);
        }
    }
}
