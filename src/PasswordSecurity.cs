/*
 * Encrypts and decrypts strings with AES-256 under a key made by hashing a seed built from the
 * machine and user names with SHA-256. Encrypt stores a fresh random IV in front of the
 * ciphertext, Base64-encodes both and adds a marker prefix. Decrypt returns unmarked text
 * unchanged, otherwise splits off the IV and decrypts the rest. Both return null for empty input
 * or any failure instead of throwing.
 */
namespace Galdemex.Windows
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>Veřejná třída pro šifrování a dešifrování jakýchkoliv textů (např. hesla v configu).
    /// Používá AES algoritmus s lokálním klíčem odvozeným ze SHA256 Hashe.</summary>
    public static class PasswordSecurity
    {
        /// <summary>
        /// Decrypt uses this prefix to tell encrypted values from plain ones.
        /// </summary>
        private const string CryptoPrefix = "ENC:";

        /// <summary>Pohyblivý zbytek pro šifrovací klíč závislý na počítači a uživateli.</summary>
        private static readonly byte[] LocalCryptoKey = Encoding.UTF8.GetBytes(
            string.Concat(Environment.MachineName, "<KEY_SEED_PART_1>", Environment.UserName, "<KEY_SEED_PART_2>"));

        /// <summary>Zašifruje prostý text ve formátu AES střed "ENC:".</summary>
        /// <param name="plainText">Šifrovaný text</param>
        /// <returns>Vrací initialization vector dohromady s šifrovaným textem.</returns>
        public static string Encrypt(string plainText)
        {
            // An empty string encrypts to null, so it does not round-trip as an empty string.
            if (string.IsNullOrEmpty(plainText)) return null;

            try
            {
                byte[] encryptedBytes = Encoding.UTF8.GetBytes(plainText);

                using (Aes aes = Aes.Create())
                {
                    aes.KeySize = 256;

                    // Odvodíme klíč z našeho seedu
                    using (SHA256 sha256 = SHA256.Create())
                    {
                        // The 32-byte SHA-256 hash matches the 256-bit key size. Because the seed
                        // includes the machine and user names, another account or computer derives
                        // a different key.
                        aes.Key = sha256.ComputeHash(LocalCryptoKey);
                        // A new IV on every call makes the same plaintext produce different output
                        // each time.
                        aes.GenerateIV();

                        using (var ms = new MemoryStream())
                        {
                            // Zapíšeme initialization vector na pocátek
                            ms.Write(aes.IV, 0, aes.IV.Length);

                            using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                            {
                                cs.Write(encryptedBytes, 0, encryptedBytes.Length);
                                // Pads and writes the last block so the buffer holds the complete
                                // ciphertext.
                                cs.FlushFinalBlock();
                            }
                            // A 5-byte plaintext gives a 16-byte IV plus 16 padded bytes, which is
                            // 44 Base64 characters and 48 characters with the prefix.
                            return CryptoPrefix + Convert.ToBase64String(ms.ToArray());
                        }
                    }
                }
            }
            catch
            {
                return null; // Chyba v generování
            }
        }

        /// <summary>Dešifruje šifrovaný text.</summary>
        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText)) return null;
            if (!cipherText.StartsWith(CryptoPrefix, StringComparison.Ordinal)) return cipherText; // Text není šifrovaný, vrací se beze změny

            try
            {
                string base64 = cipherText.Substring(CryptoPrefix.Length);
                byte[] cipherBytes = Convert.FromBase64String(base64);

                using (Aes aes = Aes.Create())
                {
                    aes.KeySize = 256;

                    using (SHA256 sha256 = SHA256.Create())
                    {
                        aes.Key = sha256.ComputeHash(LocalCryptoKey);
                        // The AES block size is 128 bits, so the IV is 16 bytes.
                        int ivLen = aes.BlockSize / 8;

                        // Input must be longer than the IV. Exactly 16 bytes would hold no
                        // ciphertext.
                        if (cipherBytes.Length <= ivLen) return null;

                        // Extrahujeme první blok jako inicializační vektor IV
                        byte[] iv = new byte[ivLen];
                        Array.Copy(cipherBytes, 0, iv, 0, ivLen);
                        aes.IV = iv;

                        // Reads the ciphertext in place after the IV without copying the array.
                        using (var ms = new MemoryStream(cipherBytes, ivLen, cipherBytes.Length - ivLen))
                        using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                        using (var reader = new MemoryStream())
                        {
                            cs.CopyTo(reader);
                            return Encoding.UTF8.GetString(reader.ToArray());
                        }
                    }
                }
            }
            catch
            {
                // Invalid Base64, a different key and padding errors all end here.
                return null; // Nesouhlasí klíč počítače nebo uživatele
            }
        }
    }
}
