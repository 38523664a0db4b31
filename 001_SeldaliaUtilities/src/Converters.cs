/*
 * Turns a Guid's 16 bytes into 22 characters: Base64 gives 24 ending in "==", the pads are
 * dropped, and "/" and "+" are replaced.
 */
using System;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Seldalia.Utilities
{
    public static class Converters
    {
        public static string GuidToBase64(Guid guid)
        {
            return Convert.ToBase64String(guid.ToByteArray())
                          .Replace("/", "-")
                          .Replace("+", "_")
                          .Replace("=", "");
        }
    }
}
