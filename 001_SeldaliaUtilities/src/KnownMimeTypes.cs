/*
 * Holds the content-type strings for spreadsheets, archives, data formats, PDF files and images,
 * so each type is spelled in one place.
 */
#nullable enable


namespace Seldalia.Utilities
{
    public static class KnownMimeTypes
    {
        /// <summary>
        /// The Office Open XML type for .xlsx workbooks; ExcelOld is the binary .xls type.
        /// </summary>
        public static string ExcelNew = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        public static string ExcelOld = "application/vnd.ms-excel";
        public static string OpenDocSheet = "application/vnd.oasis.opendocument.spreadsheet";
        public static string Zip = "application/zip";
        public static string Xml = "application/xml";
        public static string Csv = "text/csv";
        public static string Json = "application/json";

        public static string Pdf = "application/pdf";
        public static string ImagePng = "image/png";
        public static string ImageJpeg = "image/jpeg";
    }
}
