/*
 * Encrypts and decrypts strings with AES under a key derived from three text parts and a salt.
 * Keys derives both the AES key and an HMAC key. Encrypt writes the IV in front of the ciphertext,
 * and Decrypt reads it back from there before checking it.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace TEO
{
    /// <summary>
    /// AES mit aus den Teilen abgeleitetem Schlüssel. Deterministisch (der Server sucht nach verschlüsseltem Namen):
    /// der IV ist der HMAC des Klartexts und prüft beim Entschlüsseln, dass die Teile stimmen.
    /// </summary>
    public class Security
    {
        public static string Encrypt(string value, string part1, string part2, string part3, string salt)
        {
            byte[] key, mackey;
            // The parts are joined without a separator, so ("ab", "c", "d") and ("a", "bc", "d")
            // give the same keys.
            Keys(part1, part2, part3, salt, out key, out mackey);
            byte[] plain = Encoding.UTF8.GetBytes(value);
            byte[] iv;
            using (HMACSHA256 hmac = new HMACSHA256(mackey))
            {
                iv = hmac.ComputeHash(plain).Take(16).ToArray();
            }
            using (Aes aes = Aes.Create())
            using (ICryptoTransform enc = aes.CreateEncryptor(key, iv))
            {
                byte[] cipher = enc.TransformFinalBlock(plain, 0, plain.Length);
                // Aes.Create defaults to CBC with PKCS7 padding, so "hello" (5 bytes) becomes 16
                // cipher bytes, and with the IV 32 bytes, or 44 Base64 characters.
                return Convert.ToBase64String(iv.Concat(cipher).ToArray());
            }
        }

        public static string Decrypt(string value, string part1, string part2, string part3, string salt)
        {
            byte[] key, mackey;
            Keys(part1, part2, part3, salt, out key, out mackey);
            byte[] data = Convert.FromBase64String(value);
            // Even an empty plaintext pads to one 16-byte block, so any valid value holds at least
            // 32 bytes. Convert.FromBase64String throws FormatException on text that is not
            // Base64.
            if (data.Length < 32)
                throw new CryptographicException("Data too short");
            byte[] iv = data.Take(16).ToArray();
            byte[] plain;
            using (Aes aes = Aes.Create())
            using (ICryptoTransform dec = aes.CreateDecryptor(key, iv))
            {
                // With wrong parts this usually throws CryptographicException on bad padding; the
                // HMAC comparison below catches the cases where the padding happens to look valid.
                plain = dec.TransformFinalBlock(data, 16, data.Length - 16);
            }
            using (HMACSHA256 hmac = new HMACSHA256(mackey))
            {
                if (!hmac.ComputeHash(plain).Take(16).SequenceEqual(iv))
                    throw new CryptographicException("Wrong key");
            }
            return Encoding.UTF8.GetString(plain);
        }

        private static void Keys(string part1, string part2, string part3, string salt, out byte[] key, out byte[] mackey)
        {
            // Rfc2898DeriveBytes throws ArgumentException for a salt shorter than 8 bytes, and
            // this constructor uses HMAC-SHA1.
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(part1 + part2 + part3, Encoding.UTF8.GetBytes(salt), 1000))
            {
                key = derive.GetBytes(32);
                // The second call continues the same PBKDF2 output, so mackey is bytes 33 to 64
                // and never equals key.
                mackey = derive.GetBytes(32);
            }
        }
    }
}
