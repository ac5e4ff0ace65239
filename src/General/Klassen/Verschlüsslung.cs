/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, using a 32-byte key derived from a
 * password. The key is derived with PBKDF2 (Rfc2898DeriveBytes), using a fixed salt and 1000
 * iterations, and the IV is fixed. Because of this, a given password and plaintext always produce
 * the same Base64 ciphertext. Entschlüsseln reverses Verschlüsseln only on an instance built from
 * the same password.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace eFÜ.General.Klassen
{
    public class Verschlüsslung
    {
        private readonly Rfc2898DeriveBytes _DeriveBytes;
        private readonly byte[] _InitVectorBytes;
        private readonly byte[] _KeyBytes;
        private const string InitVector = "IV_PLACEHOLDER16";
        private const int PasswordIterations = 1000;
        private const string SaltValue = "SALT_PLACEHOLDER";

        public Verschlüsslung(string password)
        {
            var passwordBytes = Encoding.UTF8.GetBytes(password);
            var saltValueBytes = Encoding.UTF8.GetBytes(SaltValue);

            // This constructor overload uses HMAC-SHA1 as the PBKDF2 pseudo-random function.
            _DeriveBytes = new Rfc2898DeriveBytes(passwordBytes, saltValueBytes, PasswordIterations);

            // The IV must be 16 bytes to match Rijndael's default 128-bit block size, or
            // CreateEncryptor and CreateDecryptor throw.
            _InitVectorBytes = Encoding.UTF8.GetBytes(InitVector);
            // Requests 256 / 8 = 32 bytes, which selects a 256-bit key.
            _KeyBytes = _DeriveBytes.GetBytes(256 / 8);
        }

        #region Entschlüßeln

        public string Entschlüsseln(string encryptedText)
        {
            // This call sits outside the try, so malformed Base64 reaches the caller as a
            // FormatException instead of yielding an empty string.
            var encryptedTextBytes = Convert.FromBase64String(encryptedText);
            string plainText;
            var symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC };

            try
            {
                using (var decryptor = symmetricKey.CreateDecryptor(_KeyBytes, _InitVectorBytes))
                {
                    using (var memoryStream = new MemoryStream(encryptedTextBytes))
                    {
                        using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            // Sized to the ciphertext length because padded ciphertext is never
                            // shorter than its plaintext; decryptedByteCount trims the padding
                            // space.
                            var plainTextBytes = new byte[encryptedTextBytes.Length];
                            var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                            plainText = Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                        }
                    }
                }
            }
            catch (CryptographicException)
            {
                // A wrong password or corrupted data usually fails the padding check, and that
                // case returns an empty string.
                plainText = string.Empty;
            }
            return plainText;
        }
        #endregion Entschlüßeln

        #region Verschlüßeln
        public string Verschlüsseln(string plainText)
        {
            string cipherText;
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            var symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC };

            using (var encryptor = symmetricKey.CreateEncryptor(_KeyBytes, _InitVectorBytes))
            {
                using (var memoryStream = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                        // Writes the final padded block; without this call ToArray would miss the
                        // last block. For example, 5 plaintext bytes become 16 cipher bytes (24
                        // Base64 characters), and 16 bytes become 32 (44 characters).
                        cryptoStream.FlushFinalBlock();
                        var cipherTextBytes = memoryStream.ToArray();
                        cipherText = Convert.ToBase64String(cipherTextBytes);
                    }
                }
            }
            return cipherText;
        }
        #endregion Verschlüßeln
    }
}
