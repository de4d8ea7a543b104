/*
 * Hashes a string with SHA-256 over its UTF-8 bytes and returns the 32-byte digest as Base64 text,
 * which is always 44 characters, through one shared instance.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Intel.AntiTheft.DiscoveryApp
{
    class CryptoProvider
    {
        protected static CryptoProvider _sharedInstance = new CryptoProvider();

        public static CryptoProvider SharedInstance
        {
            get
            {
                return _sharedInstance;
            }
        }

        public string SHA256HashAsBase64String(string strInput)
        {
            string strResult = string.Empty;
            byte[] baInput = System.Text.Encoding.UTF8.GetBytes(strInput);
            using (SHA256 sha256 = new SHA256CryptoServiceProvider())
            {
                strResult = Convert.ToBase64String(sha256.ComputeHash(baInput));
            }
            // Only the UTF-8 copy of the input is zeroed; the input string and the digest array
            // are left as they are.
            Array.Clear(baInput, 0, baInput.Length);

            return strResult;
        }
    }
}
