/*
 * Extension methods on a Flurl response that read its media type and decide whether the body
 * should be handled as text.
 */
using Flurl.Http;
using System;

namespace Seldalia.Utilities
{
    public static class HttpUtils
    {
        /// <summary>
        /// Tries to read the content type of a response. May return "" if none is set
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public static string GetContentType(this IFlurlResponse response)
        {
            // Returns an empty string when the response has no Content-Type header.
            return response.ResponseMessage.Content.Headers.ContentType?.MediaType ?? string.Empty;
        }

        public static bool IsTextResponse(this IFlurlResponse response)
        {
            var ctype = response.GetContentType();

            // Any status outside 200–299 counts as text, whatever the content type says.
            if (response.StatusCode < 200 || response.StatusCode > 299)
            {
                // Fault
                return true;
            }

            // Uses a case-insensitive substring match, so "application/problem+json" matches. An
            // empty type on a 2xx response gives false.
            return
                ctype.Contains("text", StringComparison.OrdinalIgnoreCase) ||
                ctype.Contains("json", StringComparison.OrdinalIgnoreCase) ||
                ctype.Contains("xml", StringComparison.OrdinalIgnoreCase) ||
                ctype.Contains("html", StringComparison.OrdinalIgnoreCase) ||
                ctype.Contains("csv", StringComparison.OrdinalIgnoreCase) ||
                ctype.Contains("javascript", StringComparison.OrdinalIgnoreCase) ||
                ctype.Contains("x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase);
        }
    }
}
