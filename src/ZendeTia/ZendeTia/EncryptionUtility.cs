/*
 * Encrypts and decrypts streams with AES, using a key and IV derived from a password. Both methods
 * derive that pair the same way, through PBKDF2 with the password's UTF-8 bytes as salt. That
 * shared derivation is what lets Decrypt undo Encrypt. Each method copies its input through a
 * CryptoStream in 10 KB chunks, then flushes the final block and rewinds the output.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZendeTia
{
    public static class EncryptionUtility
    {
        public static void Encrypt(Stream unencryptedStream, string password, Stream encryptedStream)
        {
            AesManaged crypto = new AesManaged();
            byte[] salt=Encoding.UTF8.GetBytes(password);
            try
            {
                // Key must be drawn before IV, as in Decrypt; both come from one generator, so
                // swapping the order yields a different pair and decryption would not match.
                Rfc2898DeriveBytes keyGenerator = new Rfc2898DeriveBytes(password, salt);
                // For AES these choose a 128-bit block and a 256-bit key, so 32 key bytes and then
                // 16 IV bytes are drawn.
                crypto.BlockSize = crypto.LegalBlockSizes[0].MaxSize;
                crypto.KeySize = crypto.LegalKeySizes[0].MaxSize;
                crypto.Key = keyGenerator.GetBytes(crypto.KeySize / 8);
                crypto.IV = keyGenerator.GetBytes(crypto.BlockSize / 8);

                using (ICryptoTransform encryptor = crypto.CreateEncryptor())
                {
                    CryptoStream cryptoStream = new CryptoStream(encryptedStream, encryptor, CryptoStreamMode.Write);
                    // Disposing the reader also closes the source stream, so callers cannot reuse
                    // it afterwards.
                    using (BinaryReader reader = new BinaryReader(unencryptedStream))
                    {
                        int bytesRead = 0;
                        Byte[] buffer = new Byte[10 * 1024];
                        while ((bytesRead = reader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            cryptoStream.Write(buffer, 0, bytesRead);
                        }
                    }
                    // Writes the last padded block; the destination is then rewound, so it must
                    // support seeking.
                    cryptoStream.FlushFinalBlock();
                    encryptedStream.Seek(0, SeekOrigin.Begin);
                }
            }
            finally
            {
                crypto.Dispose();
            }
        }

        public static Stream Decrypt(Stream encryptedStream, string password)
        {
            Byte[] salt = Encoding.UTF8.GetBytes(password);
            AesManaged crypto = new AesManaged();

            try
            {
                Rfc2898DeriveBytes keyGenerator = new Rfc2898DeriveBytes(password, salt);
                crypto.BlockSize = crypto.LegalBlockSizes[0].MaxSize;
                crypto.KeySize = crypto.LegalKeySizes[0].MaxSize;
                crypto.Key = keyGenerator.GetBytes(crypto.KeySize / 8);
                crypto.IV = keyGenerator.GetBytes(crypto.BlockSize / 8);

                using (ICryptoTransform decryptor = crypto.CreateDecryptor())
                {
                    // The decrypted bytes collect in memory, and the caller owns the returned
                    // stream.
                    MemoryStream unencryptedStream = new MemoryStream();
                    CryptoStream cryptoStream = new CryptoStream(unencryptedStream, decryptor, CryptoStreamMode.Write);
                    using (BinaryReader reader = new BinaryReader(encryptedStream))
                    {
                        int bytesRead = 0;
                        Byte[] buffer = new Byte[10 * 1024];
                        while ((bytesRead = reader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            cryptoStream.Write(buffer, 0, bytesRead);
                        }
                    }
                    cryptoStream.FlushFinalBlock();
                    // Rewound so the caller reads the plaintext from its first byte.
                    unencryptedStream.Seek(0, SeekOrigin.Begin);
                    return unencryptedStream;
                }
            }
            finally
            {
                crypto.Dispose();
            }
        }
    }
}
