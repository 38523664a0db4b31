/*
 * Inspects Saga invoice data: IsLegacy tells the two document layouts apart by the root element's
 * name, and ExtractFiscalIdFromFilename pulls the fiscal id segment out of an exported file name.
 * The names it compares against live in SagaConstants.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Seldalia.Utilities
{
    public static class SagaUtils
    {
        /// <summary>
        /// Performs a quick check to determine the type of this Saga document.
        /// </summary>
        /// <returns>True if saga is legacy, false if it is new. Throws if the type is unknown.</returns>
        public static bool IsLegacy(XDocument doc)
        {
            if (doc.Root == null)
            {
                throw new Exception("root is null");
            }

            // The string converts to an XName with no namespace, so a root carrying a namespace
            // matches neither name and falls through to the exception.
            if (doc.Root.Name == SagaConstants.NewContainerName)
            {
                return false;
            }

            if (doc.Root.Name == SagaConstants.LegacyContainerName)
            {
                return true;
            }

            throw new Exception($"Unknown root element of type {doc.Root}");
        }

        /// <summary>
        /// The pattern is not anchored and ignores case, so it matches "F_" anywhere in the name;
        /// each segment runs up to the next underscore, and the last one also stops at a dot.
        /// </summary>
        public static Regex SagaFilenameRegex = new(@"F_(?<cif>[^_]+)_(?<inv>[^_]+)_(?<date>[^_.]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public static string? ExtractFiscalIdFromFilename(string filename)
        {
            string name = Path.GetFileNameWithoutExtension(filename);
            Match  m    = SagaFilenameRegex.Match(name);
            if (!m.Success)
            {
                return null;
            }

            return m.Groups["cif"].Value;
        }
    }

    public class SagaConstants
    {
        public const  string       LegacyContainerName = "Factura";
        public const  string       NewContainerName    = "Facturi";
        public const  string       HeaderName          = "Antet";
        public const  string       DetailsName         = "Detalii";
        public const  string       SummaryName         = "Sumar";
        public const  string       ObservationsName    = "Observatii";

        public static readonly List<string> LegacySequence = new List<string> { HeaderName, DetailsName, SummaryName, ObservationsName };
    }
}
