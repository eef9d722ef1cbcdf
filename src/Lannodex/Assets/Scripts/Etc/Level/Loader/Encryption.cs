// Symmetric encryption of the game's data files and prefs (levels, CDN databases, reward amounts): AES-256-CBC with a
// fresh IV stored in front of the cipher text. Strings go through UTF-8 and Base64.
using System;
using System.Security.Cryptography;
using System.Text;

namespace QuameVio
{
    public static class Encryption
    {
        private const string Passphrase = "QuameVio.Lannodex.Encryption";
        private const int IvLength = 16;

        private static byte[] s_key;

        private static byte[] Key
        {
            get
            {
                if (s_key == null)
                {
                    s_key = SHA256.HashData(Encoding.UTF8.GetBytes(Passphrase));
                }
                return s_key;
            }
        }

        public static byte[] Encrypt(byte[] plain)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(plain, aes.IV);

                byte[] result = new byte[IvLength + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, result, 0, IvLength);
                Buffer.BlockCopy(cipher, 0, result, IvLength, cipher.Length);
                return result;
            }
        }

        public static byte[] Decrypt(byte[] encrypted)
        {
            byte[] iv = new byte[IvLength];
            Buffer.BlockCopy(encrypted, 0, iv, 0, IvLength);

            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                return aes.DecryptCbc(new ReadOnlySpan<byte>(encrypted, IvLength, encrypted.Length - IvLength), iv);
            }
        }

        public static string Encrypt(string plain)
        {
            return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(plain)));
        }

        public static string Decrypt(string encrypted)
        {
            // Text this class did not encrypt (a placeholder left where a secret was) decrypts to nothing.
            if (encrypted == null || encrypted.Length % 4 != 0 || !Convert.TryFromBase64String(encrypted, new byte[encrypted.Length], out int length) || length <= IvLength)
            {
                LogIt.Error("Encryption", "Not an encrypted text: " + encrypted);
                return null;
            }
            return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(encrypted)));
        }
    }
}
