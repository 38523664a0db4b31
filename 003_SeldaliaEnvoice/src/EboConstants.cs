/*
 * Holds the fixed codes and lookup tables used when reading e-invoice documents. These cover XML
 * element names and namespace URIs, converters from code-list text to enums, Romanian country,
 * currency and county codes, and data codes such as the placeholder personal id and the extension
 * reason codes. Everything is static and built once per process, so callers share the dictionaries
 * and sets and should treat them as read-only.
 */
namespace Seldalia.Envoice;

public static class EboConstants {
    public static class XmlElements {
        public const string UblInvoice = "Invoice";
        public const string UblCreditNote = "CreditNote";
        public const string AnafHeader = "header";
        public const string Signature = "Signature";

        /// <summary>
        /// Set of the local element names above, built with the default case-sensitive string
        /// comparer, so 'Invoice' is a member but 'invoice' is not. A new element constant must be
        /// added here too, or membership tests will miss it.
        /// </summary>
        public static readonly HashSet<string> AllElements = new HashSet<string> {
            UblInvoice,
            UblCreditNote,
            AnafHeader,
            Signature
        };
    }

    public static class Enums {
        public static EboDocumentType GetDocumentType(string documentTypeCode) {
            // Surrounding whitespace is trimmed before matching, so ' 381 ' gives CreditNote. Each
            // case returns the enum member whose numeric value equals the code. Any other code
            // throws, with the untrimmed input in the message.
            return documentTypeCode.Trim() switch {
                "380" => EboDocumentType.Invoice,
                "381" => EboDocumentType.CreditNote,
                "384" => EboDocumentType.CorrectedInvoice,
                "389" => EboDocumentType.SelfBilledInvoice,
                "751" => EboDocumentType.InvoiceInfoForAccounting,
                _ => throw new Exception($"Unknown document type {documentTypeCode}"),
            };
        }

        public static EboPeriodCode GetInvoicePeriodCode(string invoicePeriodCode) {
            // Follows the same pattern as GetDocumentType: it trims the input, maps the three
            // supported period codes to EboPeriodCode members of equal value, and throws on
            // anything else, such as '5'.
            return invoicePeriodCode.Trim() switch {
                "3" => EboPeriodCode.DocumentIssueDate,
                "35" => EboPeriodCode.DeliveryDate,
                "432" => EboPeriodCode.PaidToDate,
                _ => throw new Exception($"Unknown invoice period code {invoicePeriodCode}"),
            };
        }
    }

    public static class Romanian {
        public const string CountryCode = "RO";
        public const string CurrencyCode = "RON";
        /// <summary>
        /// CapitalCode is also the Counties key for the capital, whose sectors are kept separately
        /// in CapitalSubdivisions. County keys are CountryCode plus a dash, and lookups are
        /// case-sensitive, so 'ro-cj' finds nothing.
        /// </summary>
        public const string CapitalCode = "RO-B";

        // ISO 3166-2:RO
        public static readonly Dictionary<string, string> Counties =
            new() {
                { "RO-AB", "Alba" },
                { "RO-AR", "Arad" },
                { "RO-AG", "Argeș" },
                { "RO-BC", "Bacău" },
                { "RO-BH", "Bihor" },
                { "RO-BN", "Bistrița-Năsăud" },
                { "RO-BR", "Brăila" },
                { "RO-BV", "Brașov" },
                { "RO-BT", "Botoșani" },
                { "RO-B", "București" },
                { "RO-BZ", "Buzău" },
                { "RO-CS", "Caraș-Severin" },
                { "RO-CL", "Călărași" },
                { "RO-CJ", "Cluj" },
                { "RO-CT", "Constanța" },
                { "RO-CV", "Covasna" },
                { "RO-DB", "Dâmbovița" },
                { "RO-DJ", "Dolj" },
                { "RO-GL", "Galați" },
                { "RO-GR", "Giurgiu" },
                { "RO-GJ", "Gorj" },
                { "RO-HR", "Harghita" },
                { "RO-HD", "Hunedoara" },
                { "RO-IL", "Ialomița" },
                { "RO-IS", "Iași" },
                { "RO-IF", "Ilfov" },
                { "RO-MM", "Maramureș" },
                { "RO-MH", "Mehedinți" },
                { "RO-MS", "Mureș" },
                { "RO-NT", "Neamț" },
                { "RO-OT", "Olt" },
                { "RO-PH", "Prahova" },
                { "RO-SM", "Satu Mare" },
                { "RO-SJ", "Sălaj" },
                { "RO-SB", "Sibiu" },
                { "RO-SV", "Suceava" },
                { "RO-TR", "Teleorman" },
                { "RO-TM", "Timiș" },
                { "RO-TL", "Tulcea" },
                { "RO-VS", "Vaslui" },
                { "RO-VL", "Vâlcea" },
                { "RO-VN", "Vrancea" }
            };

        /// <summary>
        /// Keys are upper case with no space, while the display values have a space, so input must
        /// be brought to the key form before lookup.
        /// </summary>
        public static readonly Dictionary<string, string> CapitalSubdivisions =
            new() {
                { "SECTOR1", "Sector 1" },
                { "SECTOR2", "Sector 2" },
                { "SECTOR3", "Sector 3" },
                { "SECTOR4", "Sector 4" },
                { "SECTOR5", "Sector 5" },
                { "SECTOR6", "Sector 6" },
            };
    }

    public static class Data {
        /// <summary>
        /// InvoiceParty.MakeKey compares a trimmed fiscal id with this value. On a match it keys
        /// the party by a hash of its name and address instead of by the id.
        /// </summary>
        public const string NullCnp = "0000000000000";
        public const string LineExtensionQuantityCode = "XPP";

        /// <summary>
        /// Some codes map to null, so a key that is present with a null value differs from a
        /// missing key. Use TryGetValue or ContainsKey rather than treating a null result as
        /// absent.
        /// </summary>
        public static readonly Dictionary<string, string?> ExtensionReasonCodes = new() {
            { "95", null },
            { "TV", "transport" },
            { "ZZZ", "de comun acord" },
            { "100", null },
            { "FC", "transport" },
            { "104", "standard" },
	        { "AEP", "colectare taxe din drepturi de autor" }
		};
    }

    public static class XmlNamespaces {
        public const string UblInvoice = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
        public const string UblCreditNote = "urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2";
        public const string CiiInvoice = "urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100";
        public const string DocumentReply = "mfp:anaf:dgti:spv:reqMesaj:v1";
        public const string Notice = "mfp:anaf:dgti:efactura:mesajEroriFactuta:v1";
        public const string UploadDocumentResponse = "mfp:anaf:dgti:spv:respUploadFisier:v1";
        public const string Signature = "http://www.w3.org/2000/09/xmldsig#";

        public const string CommonBasicComponents2 = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        public const string CommonAggregateComponents = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
    }
}
