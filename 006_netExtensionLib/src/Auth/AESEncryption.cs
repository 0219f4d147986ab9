/*
 * Encrypts and decrypts byte arrays with a password. Each call derives key and IV from the
 * password and a 32-byte salt with Rfc2898DeriveBytes over 5000 iterations, then runs Rijndael in
 * CBC mode. EncryptSalted puts the random salt in front of the ciphertext and DecryptSalted reads
 * it back from there, so both must keep the same salt size, iteration count and key-then-IV
 * derivation order.
 */
using System;
using System.Linq;
using System.Text;
using netExtensionLib.Xml;
using System.IO;
using System.Security.Cryptography;

namespace netExtensionLib.Auth
{
    public static class AESEncryption
    {
        //encrypt key
        private const int KeySize256 = 256;
        //salting
        private const int SaltSize = 32;
        //password hashing since 0.9
        public const int Iterations = 5000;
        private static byte[] GenerateSaltBytes(int size)
        {
            var salt = new byte[size];
            using (var provider = new RNGCryptoServiceProvider())
                provider.GetBytes(salt);
            return salt;
        }
        public static byte[] EncryptSalted(byte[] plainBytes, string password)
        {
            if (plainBytes == null)
                throw new ArgumentNullException(nameof(plainBytes));
            if (password == null)
                throw new ArgumentNullException(nameof(password));
            //random salt
            var salt = GenerateSaltBytes(SaltSize);
            //new key
            using (var key = new Rfc2898DeriveBytes(password, salt, Iterations))
            using (Rijndael aesAlg = Rijndael.Create())
            {
                aesAlg.KeySize = KeySize256;
                // Key and IV come from one derivation stream: the first 32 bytes form the key and
                // the next BlockSize/8 bytes the IV, so swapping these two lines changes both.
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);
                aesAlg.Mode = CipherMode.CBC;
                using (var ms = new MemoryStream())
                {
                    using (var cs = new CryptoStream(ms, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        // Create the streams used for encryption.
                        cs.Write(plainBytes, 0, plainBytes.Length);
                    }
                    // The CryptoStream is disposed before ToArray so that its final padded block
                    // is flushed into ms; reading earlier would lose that block.
                    var cipherBytes = ms.ToArray();
                    // The output is the 32 salt bytes followed by the ciphertext.
                    var ret = new byte[salt.Length + cipherBytes.Length];
                    System.Array.Copy(salt, 0, ret, 0, salt.Length);
                    System.Array.Copy(cipherBytes, 0, ret, salt.Length, cipherBytes.Length);
                    return ret;
                }
            }
        }
        public static byte[] DecryptSalted(byte[] saltedCipherBytes, string password)
        {
            if (saltedCipherBytes == null)
                throw new ArgumentNullException(nameof(saltedCipherBytes));
            if (password == null)
                throw new ArgumentNullException(nameof(password));
            // Get the salt
            var salt = new byte[SaltSize];
            //Get encrypted data
            var cipherBytes = new byte[saltedCipherBytes.Length - salt.Length];
            // Copy the salt and the cipher
            System.Array.Copy(saltedCipherBytes, 0, salt, 0, salt.Length);
            System.Array.Copy(saltedCipherBytes, salt.Length, cipherBytes, 0, saltedCipherBytes.Length - salt.Length);
            //new decryption key with salt and predefined iterations
            using (var key = new Rfc2898DeriveBytes(password, salt, Iterations))
            using (var aesAlg = Rijndael.Create())
            {
                aesAlg.KeySize = KeySize256;
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);
                aesAlg.Mode = CipherMode.CBC;

                using (var msDecrypt = new MemoryStream())
                using (var csDecrypt = new CryptoStream(msDecrypt, aesAlg.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    csDecrypt.Write(cipherBytes, 0, cipherBytes.Length);
                    // Closing flushes the last block and strips the padding before msDecrypt is
                    // read. A wrong password gives a different key, so the result is either an
                    // exception or bytes unlike the plaintext.
                    csDecrypt.Close();
                    return msDecrypt.ToArray();
                }
            }
        }
    }
}
