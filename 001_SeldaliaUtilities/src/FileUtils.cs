#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Seldalia.Utilities
{
    public static class FileUtils
    {
        /// <summary>
        /// Calculates hash of file contents using <see cref="MD5"/> algorithm and returns that as a Base64 encoded string
        /// </summary>
        public static string CalculateHash(byte[] fileContent)
        {
            ArgumentNullException.ThrowIfNull(fileContent);

            using MD5 md5 = MD5.Create();
            // The 16-byte digest gives 24 Base64 characters. '/' and '+' may appear, so the text
            // cannot be used as a file name as is.
            byte[] hash    = md5.ComputeHash(fileContent);
            string hashStr = Convert.ToBase64String(hash);

            return hashStr;
        }

        /// <summary>
        /// Calculates hash of file contents using <see cref="SHA256"/> and returns that as a Base64 encoded string
        /// </summary>
        public static string CalculateSha256(byte[] fileContent)
        {
            ArgumentNullException.ThrowIfNull(fileContent);

            // The 32-byte digest gives 44 Base64 characters.
            byte[] hash    = SHA256.HashData(fileContent);
            string hashStr = Convert.ToBase64String(hash);

            return hashStr;
        }

        /// <summary>
        /// Replaces invalid file name characters and spaces with underscores.
        /// It does not check for reserved OS names (e.g. CON, COM1, etc. on Windows).
        /// </summary>
        public static string SanitizeFileName(string fileName)
        {
            // The invalid set comes from the running platform and differs between Windows and
            // Unix. The output always has the input's length: "my report.pdf" gives
            // "my_report.pdf".
            HashSet<char> invalid = new(Path.GetInvalidFileNameChars()) { ' ' };

            StringBuilder sb = new(fileName.Length);

            foreach (char t in fileName)
            {
                if (invalid.Contains(t))
                {
                    sb.Append('_');
                }
                else
                {
                    sb.Append(t);
                }
            }

            return sb.ToString();
        }
    }
}
