/*
 * Decrypts byte arrays with DES, deriving the key and IV from a Base64 app setting. DecryptData
 * loads the key on demand into the shared static des field, decrypts, and then clears the field.
 * Every call therefore repeats the derivation from configuration.
 */
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;

namespace Obnofen.Pospac.Key.Toolsets
{
    public static class Cryptography
    {
        public const string passwordKey = "Text1";
        [SuppressMessage("Microsoft.Performance", "CA1802", Justification="Magic number taken from original code")]
        private const int iterations = 1001;

        [SuppressMessage("Microsoft.Security", "CA5350", Justification = "DES is in use because of hardware key requirements"), SuppressMessage("Microsoft.Cryptographic.Standard", "CA5350", Justification = "DES is in use because of hardware key requirements")]
        private static DESCryptoServiceProvider des;

        /// <summary>
        /// Reads the app setting named by the passwordKey constant (the local of the same name
        /// further down is not in scope here) and Base64-decodes it. A missing, empty or
        /// shorter-than-16-byte value leaves des unset, bytes past the 16th are ignored, and
        /// malformed Base64 makes FromBase64String throw FormatException.
        /// </summary>
        private static void LoadKey()
        {
            System.Collections.Specialized.NameValueCollection settings = ConfigurationManager.AppSettings;
            string passwordKey64 = settings[passwordKey];
            Byte[] data = null;
            if (!string.IsNullOrEmpty(passwordKey64))
                data = Convert.FromBase64String(passwordKey64);
            if (data != null && data.Length >= 16)
            {
                byte[] salt = new byte[8];
                Array.Copy(data, salt, 8);
                byte[] password = new byte[8];
                Array.Copy(data, 8, password, 0, 8);
                
                // The first 8 bytes go in as the password argument of Rfc2898DeriveBytes and the
                // next 8 as its salt. Successive GetBytes calls continue one derived stream, so
                // the key is bytes 1 to 8 of that stream and the IV is bytes 9 to 16.
                Rfc2898DeriveBytes passwordKey = new Rfc2898DeriveBytes(salt, password, iterations);
                des = new DESCryptoServiceProvider();
                des.Key = passwordKey.GetBytes(8);
                des.IV = passwordKey.GetBytes(8);
            }
        }

        internal static void UnloadKey()
        {
            if (des != null)
            {
                des.Clear();
                des = null;
            }
        }

        internal static Byte[] DecryptData(Byte[] cypher)
        {
            if (des == null)
                LoadKey();
            using (MemoryStream stream = new MemoryStream(cypher))
            {
                Byte[] plain;
                try
                {
                    using (CryptoStream cryptStream = new CryptoStream(stream, des.CreateDecryptor(), CryptoStreamMode.Read))
                    {
                        using (BinaryReader reader = new BinaryReader(cryptStream))
                        {
                            // Plaintext is never longer than the padded ciphertext, so asking for
                            // cypher.Length bytes reads to the end; ReadBytes returns fewer bytes
                            // when the stream ends first.
                            plain = reader.ReadBytes(cypher.Length);
                            reader.Close();
                        }
                    }
                }
                catch (CryptographicException) // Padding error
                {
                    // A wrong key or corrupt ciphertext surfaces as a padding
                    // CryptographicException, so the caller gets an empty array instead of an
                    // exception.
                    plain = new byte[0];
                }

                // Runs after success and after the caught failure alike, so the derived key does
                // not stay in the static field between calls.
                UnloadKey();

                return plain;
            }
        }
    }
}
