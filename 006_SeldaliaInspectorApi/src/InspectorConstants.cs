/*
 * Report-version identifiers sent to the PDF renderer, at launch and with each request.
 */
namespace Seldalia.InspectorApi;

public static class InspectorConstants
{
    public static class ExternalPdfVersions
    {
        /// <summary>
        /// Changing this changes the version used at launch and in every request together.
        /// </summary>
        public const string OwnLatest = Own20250212;
        public const string Own20240202 = "20240202";
        public const string Own20250210 = "20250210";
        public const string Own20250212 = "20250212";
    }
}
