using System;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QrDisplayFree
{
    public class MyCrypto111
    {
        /// <summary>
        /// Decrypts with the same username-derived key and IV as EncryptTextSimLimit. A wrong
        /// username or altered text usually fails the padding check and throws; input that is not
        /// Base64 throws FormatException. Neither is caught here.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static string DecryptTextSimLimit(string encryptedString, string username)
        {
            // Use RijndaelManaged for AES encryption
            using (RijndaelManaged aesAlg = new RijndaelManaged())
            {
                // Set the key and IV from the provided username
                aesAlg.Key = GetKeyBytes("12345"+username.ToLower().Trim());
                // Key and IV come from the same string, so they hold the same 16 bytes. The same
                // plaintext and username therefore always give the same output. The username is
                // lowercased and trimmed, so "Bob " and "bob" decrypt alike, and
                // EncryptTextSimLimit must keep the same normalisation. A null username throws.
                aesAlg.IV = GetKeyBytes("12345"+username.ToLower().Trim());
                // Only Key and IV are passed on. The inner instance keeps its own defaults, which
                // for RijndaelManaged are also CBC and PKCS7, so both sides still match.
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;

                // Decrypt the encrypted string
                return DecryptStringFromBytes(Convert.FromBase64String(encryptedString), aesAlg.Key, aesAlg.IV);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static string EncryptTextSimLimit(string plainText, string username)
        {
            // Use RijndaelManaged for AES encryption
            using (RijndaelManaged aesAlg = new RijndaelManaged())
            {
                // Set the key and IV from the provided username
                aesAlg.Key = GetKeyBytes("12345"+username.ToLower().Trim());
                aesAlg.IV = GetKeyBytes("12345"+username.ToLower().Trim());
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;

                // Encrypt the plaintext
                return Convert.ToBase64String(EncryptStringToBytes(plainText, aesAlg.Key, aesAlg.IV));
            }
        }

        /// <summary>
        /// Returns exactly 16 bytes, which makes the key AES-128. Longer input is cut off and
        /// shorter input is padded with zeros. For example, "12345bob" is 8 bytes followed by 8
        /// zero bytes. Only the first 11 UTF-8 bytes of a username count, and a multi-byte
        /// character can be split.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private static byte[] GetKeyBytes(string key)
        {
            byte[] keyBytes = new byte[16]; // You can adjust this length if needed
            byte[] providedKeyBytes = Encoding.UTF8.GetBytes(key);

            // Copy the provided key bytes to the key byte array
            Array.Copy(providedKeyBytes, 0, keyBytes, 0, Math.Min(providedKeyBytes.Length, keyBytes.Length));

            return keyBytes;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] protected static byte[] EncryptStringToBytes(string plainText, byte[] Key, byte[] IV)
        {
            // RijndaelManaged object is used to encrypt the data.
            using (RijndaelManaged aesAlg = new RijndaelManaged())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        // Disposing the writer also closes the CryptoStream, which writes the
                        // final padded block. ToArray must come after this or the output is short.
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            // Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        return msEncrypt.ToArray();
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] protected static string DecryptStringFromBytes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Declare the string used to hold the decrypted text.
            string plaintext = null;

            // Create a RijndaelManaged object
            // with the specified key and IV.
            using (RijndaelManaged aesAlg = new RijndaelManaged())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create a decryptor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        // Any padding error surfaces while reading here.
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                            return plaintext;
                        }
                    }
                }
            }
        }
    }
}
