/*
 * Both methods derive the key through create, so text encrypted with one key text decrypts only
 * with that same key text. The result is base64 of the padded cipher blocks.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace EvveLio.Utilities
{
    /// <summary>
    /// 3DES (keyed by the MD5 of the key text) as base64 text; a wrong or corrupt text throws.
    /// </summary>
    public static class Encryption
    {
        public static string EncryptStringTDES(string text, string key)
        {
            using (var tdes = create(key))
            using (var enc = tdes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string DecryptStringTDES(string text, string key)
        {
            using (var tdes = create(key))
            using (var dec = tdes.CreateDecryptor())
            {
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
            }
        }

        static TripleDES create(string key)
        {
            var tdes = TripleDES.Create();
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // MD5 gives 16 bytes, which TripleDES takes as a two-key key.
                tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            // ECB uses no IV, so the key text alone decides the output and nothing else needs
            // storing.
            tdes.Mode = CipherMode.ECB;
            // Pads to whole 8-byte blocks: 5 bytes of text become 8, which is 12 base64
            // characters, and 8 bytes become 16.
            tdes.Padding = PaddingMode.PKCS7;
            return tdes;
        }
    }
}
