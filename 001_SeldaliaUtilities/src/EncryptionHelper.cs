/*
 * Encrypts and decrypts strings with AES under one process-wide key held in a static property,
 * which SetEncryptionKey must fill with a Base64 key before either call works. Encrypt returns the
 * marker "enc::" followed by Base64 ciphertext; Decrypt refuses text lacking that marker, strips
 * it and reverses the steps. Both build their cipher through CreateAes, so mode, padding and key
 * must stay the same for earlier output to decrypt. The file also holds an exception for unhandled
 * enum values and a helper that infers its type argument.
 */
#nullable enable

using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Seldalia.Utilities
{
    public static class EncryptionHelper
    {
        public const string Prefix = "enc::";

        public static string? Key
        {
            get;
            private set;
        }

        /// <summary>
        /// https://stackoverflow.com/questions/10168240/encrypting-decrypting-a-string-in-c-sharp
        /// </summary>
        public static string? Encrypt(string? dataToEncrypt)
        {
            if (dataToEncrypt == null)
            {
                return null;
            }

            using Aes aes = CreateAes();
            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    using (var sw = new StreamWriter(cs))
                    {
                        sw.Write(dataToEncrypt);
                    }

                    // Read only after the writer's block ends: disposing the writer closes the
                    // CryptoStream, which writes the final padded block, so reading the buffer
                    // earlier would cut it off.
                    var encrypted = ms.ToArray();

                    return $"{Prefix}{Convert.ToBase64String(encrypted)}";
                }
            }
        }

        public static string? Decrypt(string? dataToDecrypt)
        {
            // Unlike Encrypt, which returns null for null input before any key check, this throws
            // when no key is set even if the input is null.
            ArgumentNullException.ThrowIfNull(Key, "Encryption key");

            if (dataToDecrypt == null)
            {
                return null;
            }

            if (!dataToDecrypt.StartsWith(Prefix))
            {
                throw new Exception("Encrypted string doesn't contain preamble");
            }

            using Aes aes = CreateAes();
            ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

            using (var ms = new MemoryStream(Convert.FromBase64String(dataToDecrypt.Substring(Prefix.Length))))
            {
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                using (var sr = new StreamReader(cs))
                {
                    string? result = sr.ReadToEnd();
                    return result;
                }
            }
        }

        private static Aes CreateAes()
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(Key, "Missing encryption key");

            Aes aes = Aes.Create();
            // The decoded key must be 16, 24 or 32 bytes for AES; any other length makes this
            // assignment throw.
            aes.Key = Convert.FromBase64String(Key);
            // ECB uses no IV, so Encrypt and Decrypt agree without storing one, and the same text
            // under the same key gives the same output each time.
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }

        public static void SetEncryptionKey(string key)
        {
            Key = key;
        }
    }

    public class EnumNotSupportedException<T> : Exception
        where T : Enum
    {
        /// <summary>
        /// (Don't use constructor directly. Use <see cref="EnumNotSupportedException.Create{T}(T)"/> instead.)
        /// </summary>

        public EnumNotSupportedException(T value) : base($"Enum value {typeof(T).Name}.{value} is not supported")
        {
        }
    }

    /// <summary>
    /// This exists solely to allow you to use <see cref="EnumNotSupportedException"/> without specifying the enum type explicitly:
    /// <code>
    /// throw EnumNotSupportedException.Create( something );
    /// </code>
    /// As opposed to:
    /// <code>
    /// throw new EnumNotSupportedException&lt;MyEnum&gt;( something );
    /// </code>
    ///
    /// Feel free to use the constructor if you prefer the explicit type parameter.
    /// </summary>
    public static class EnumNotSupportedException
    {
#pragma warning disable CA1000 // Do not declare static members on generic types
        public static EnumNotSupportedException<T> Create<T>(T value) where T : Enum
        {
            return new EnumNotSupportedException<T>(value);
        }
#pragma warning restore CA1000 // Do not declare static members on generic types
    }
}
