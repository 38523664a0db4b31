/*
 * Defines fixed sets of code values as shared static readonly instances of small classes, each
 * with a GetAll list and a lookup. Each lookup rebuilds the list through GetAll and returns the
 * first entry whose key matches, or null when none does. Codes are compared exactly, while MIME
 * types are compared ignoring case. EboMimeType ties each MIME type to the file extensions it
 * permits, and IsSafeExtension checks an extension against the entry found for a MIME type.
 * EboNotice deserializes an XML error message into its uploader id, upload id and list of error
 * texts.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using Seldalia.Utilities;

namespace Seldalia.Envoice;

/// <summary>
///     The IdentifierSchemeAgencyCode belonging to The European Article Number Association,
///     whose official name is GS1. Identifiers delivered by this agency are global.
/// </summary>
[SuppressMessage("PackageVersioning", "LorvovanPackageVersioning", Justification = "NA")]
public class EboInternationalCodeDesignator
{
    public static readonly EboInternationalCodeDesignator GTIN = new() { Code = "0160", Name = "GTIN" };
    public static readonly EboInternationalCodeDesignator EAN = new() { Code = "0088", Name = "GLN" };
    public static readonly EboInternationalCodeDesignator GS1 = new() { Code = "0209", Name = "GS1" };

    public required string Code { get; init; }
    /// <summary>
    /// Name has a public setter, so assigning it on one of the shared static instances changes it
    /// for every caller.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Returns a new list on every call, so a caller may add or remove items without touching other
    /// callers, though the items are the shared instances.
    /// </summary>
    public static List<EboInternationalCodeDesignator> GetAll()
    {
        return [GTIN, EAN, GS1];
    }

    /// <summary>
    /// Uses an ordinal, case-sensitive match. For example, "0088" returns EAN, whose Name is "GLN",
    /// while "88" or null returns null.
    /// </summary>
    public static EboInternationalCodeDesignator? GetByCode(string code)
    {
        return GetAll().Where(r => r.Code == code).FirstOrDefault();
    }
}

[SuppressMessage("PackageVersioning", "LorvovanPackageVersioning", Justification = "NA")]
public class EboItemTypeIdCode
{
    /// <summary>
    /// Only NC8 and CPV set KnownType to a member of this enum. Every other instance leaves
    /// KnownType null.
    /// </summary>
    public enum Known
    {
        NC8,
        CPV
    }

    public static readonly EboItemTypeIdCode NC8 = new() { Code = "TSP", Name = "NC8", KnownType = Known.NC8 };
    public static readonly EboItemTypeIdCode CPV = new() { Code = "STI", Name = "CPV", KnownType = Known.CPV };

    public static readonly EboItemTypeIdCode CustomsNumber = new() { Code = "CV", Name = "Cod vamal" };
    public static readonly EboItemTypeIdCode LotNumber = new() { Code = "BB", Name = "Lot" };
    /// <summary>
    /// LotNumber and BatchNumber share the Name "Lot", so only Code tells them apart.
    /// </summary>
    public static readonly EboItemTypeIdCode BatchNumber = new() { Code = "NB", Name = "Lot" };
    public static readonly EboItemTypeIdCode EAN = new() { Code = "EN", Name = "EAN" };
    public static readonly EboItemTypeIdCode MutuallyDefined = new() { Code = "ZZZ", Name = "Definit de comun acord" };
    public static readonly EboItemTypeIdCode HarmonizedSystem = new() { Code = "HS", Name = "HS (sistem armonizat)" };
    public static readonly EboItemTypeIdCode SerialNumber = new() { Code = "SN", Name = "Serie" };
    public static readonly EboItemTypeIdCode VersionNumber = new() { Code = "AA", Name = "Versiune" };
    public static readonly EboItemTypeIdCode SKU = new() { Code = "SK", Name = "SKU" };


    public required string Code { get; init; }
    public required string Name { get; set; }
    public Known? KnownType { get; set; }

    public static List<EboItemTypeIdCode> GetAll()
    {
        return
        [
            NC8, CPV, CustomsNumber, LotNumber, BatchNumber, EAN, MutuallyDefined, HarmonizedSystem, SerialNumber, VersionNumber,
            SKU
        ];
    }

    /// <summary>
    /// For example, "STI" returns CPV with KnownType Known.CPV, while "sti" returns null because
    /// the match is case-sensitive.
    /// </summary>
    public static EboItemTypeIdCode? GetByCode(string code)
    {
        return GetAll().Where(r => r.Code == code).FirstOrDefault();
    }
}

/// <summary>
///     AE for reverse charge
///     E for exempt
///     S for standard
///     Z for zero rated
///     G for export
///     O for out of scope
///     K for intracomm
/// </summary>
[SuppressMessage("PackageVersioning", "LorvovanPackageVersioning", Justification = "NA")]
public class EboVatCategory
{
    public static readonly EboVatCategory ReverseCharge =
        new() { Code = "AE", DescriptionRo = "TVA cu taxare inversă", DescriptionEn = "VAT Reverse Charge" };

    public static readonly EboVatCategory Exempt = new()
        { Code = "E", DescriptionRo = "Scutit de TVA", DescriptionEn = "Exempt from Tax" };

    public static readonly EboVatCategory Standard = new()
        { Code = "S", DescriptionRo = "Cota normală și cota redusă a TVA", DescriptionEn = "Standard rate" };

    public static readonly EboVatCategory ZeroRated =
        new() { Code = "Z", DescriptionEn = "Zero rated goods", DescriptionRo = "Produse cota 0" };

    /// <summary>
    /// For G, K, L, M and B, DescriptionRo holds the same English text as DescriptionEn.
    /// </summary>
    public static readonly EboVatCategory FreeExport = new()
        { Code = "G", DescriptionEn = "Free export item, VAT not charged", DescriptionRo = "Free export item, VAT not charged" };

    public static readonly EboVatCategory OutOfScope = new()
        { Code = "O", DescriptionRo = "Nu face obiectul TVA", DescriptionEn = "Services outside scope of tax" };

    public static readonly EboVatCategory ExemptIntraCommunity = new()
    {
        Code = "K", DescriptionEn = "VAT exempt for EEA intra-community supply",
        DescriptionRo = "VAT exempt for EEA intra-community supply"
    };

    public static readonly EboVatCategory CanaryIslandsIndirectTax = new()
    {
        Code = "L", DescriptionEn = "Canary Islands general indirect tax",
        DescriptionRo = "Canary Islands general indirect tax"
    };

    public static readonly EboVatCategory CeutaMelillaTax = new()
    {
        Code = "M", DescriptionEn = "Tax for production, services and importation in Ceuta and Melilla",
        DescriptionRo = "Tax for production, services and importation in Ceuta and Melilla"
    };

    public static readonly EboVatCategory TransferredVatItaly = new()
    {
        Code = "B", DescriptionEn = "Transferred (VAT), In Italy",
        DescriptionRo = "Transferred (VAT), In Italy"
    };

    public required string Code { get; init; }

    public required string DescriptionRo { get; init; }

    public required string DescriptionEn { get; init; }

    /// <summary>
    /// Lists Standard first rather than in declaration order, so anything that enumerates this list
    /// sees that order.
    /// </summary>
    public static List<EboVatCategory> GetAll()
    {
        return
        [
            Standard,
            OutOfScope,
            Exempt,
            ReverseCharge,
            ZeroRated,
            FreeExport,
            ExemptIntraCommunity,
            CanaryIslandsIndirectTax,
            CeutaMelillaTax,
            TransferredVatItaly
        ];
    }

    /// <summary>
    /// For example, "K" returns ExemptIntraCommunity and "X" returns null.
    /// </summary>
    public static EboVatCategory? GetByCode(string code)
    {
        return GetAll().Where(r => r.Code == code).FirstOrDefault();
    }
}

[SuppressMessage("PackageVersioning", "LorvovanPackageVersioning", Justification = "NA")]
public class EboReferenceCategory
{
    public static readonly EboReferenceCategory OrderAcknowledgement = new() { Code = "AAA", Name = "Confirmare comandă" };
    public static readonly EboReferenceCategory Waybill = new() { Code = "AAM", Name = "AWB" };
    public static readonly EboReferenceCategory LicensePlate = new() { Code = "ABZ", Name = "Număr de înmatriculare" };
    public static readonly EboReferenceCategory OrderDocument = new() { Code = "ON", Name = "Număr comandă" };

    /// <summary>
    /// Unlike Code in the other classes, this Code has a setter. Changing it on a shared instance
    /// changes what GetByCode matches.
    /// </summary>
    public required string Code { get; set; }
    public required string Name { get; set; }

    public static List<EboReferenceCategory> GetAll()
    {
        return [OrderAcknowledgement, Waybill, LicensePlate, OrderDocument];
    }

    public static EboReferenceCategory? GetByCode(string code)
    {
        return GetAll().Where(r => r.Code == code).FirstOrDefault();
    }
}

[SuppressMessage("PackageVersioning", "LorvovanPackageVersioning", Justification = "NA")]
public class EboMimeType
{
    public static readonly EboMimeType Csv = new() { AllowedExtensions = [".csv"], MimeType = KnownMimeTypes.Csv };
    public static readonly EboMimeType Pdf = new() { AllowedExtensions = [".pdf"], MimeType = KnownMimeTypes.Pdf };
    public static readonly EboMimeType ImagePng = new() { AllowedExtensions = [".png"], MimeType = KnownMimeTypes.ImagePng };

    public static readonly EboMimeType ImageJpeg = new()
        { AllowedExtensions = [".jpg", ".jpeg"], MimeType = KnownMimeTypes.ImageJpeg };

    /// <summary>
    /// Both ExcelNew and OpenDocSheet accept ".xls" and ".xlsx". Each entry is reached only through
    /// its own MIME type, so either MIME type permits those extensions.
    /// </summary>
    public static readonly EboMimeType ExcelNew = new() { AllowedExtensions = [".xls", ".xlsx"], MimeType = KnownMimeTypes.ExcelNew };

    public static readonly EboMimeType OpenDocSheet = new()
        { AllowedExtensions = [".xls", ".xlsx", ".ods", ".fods"], MimeType = KnownMimeTypes.OpenDocSheet };

    /// <summary>
    /// Extensions are stored lowercase with a leading dot and compared exactly, so callers must
    /// pass the extension in that form.
    /// </summary>
    public required string[] AllowedExtensions { get; set; } = [];

    public required string MimeType { get; set; }

    public static List<EboMimeType> GetAll()
    {
        return [Csv, Pdf, ImagePng, ImageJpeg, ExcelNew, OpenDocSheet];
    }

    /// <summary>
    /// An unknown MIME type gives false. Matching the MIME type ignores case, but matching the
    /// extension does not: with ImageJpeg's MIME type, ".jpeg" gives true and ".JPEG" gives false.
    /// </summary>
    public static bool IsSafeExtension(string mimeType, string extension)
    {
        var mime = GetByMimeType(mimeType);
        if (mime == null)
        {
            return false;
        }

        return mime.AllowedExtensions.Contains(extension);
    }

    public static EboMimeType? GetByMimeType(string mimeType)
    {
        return GetAll().Where(r => string.Equals(r.MimeType, mimeType, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
    }
}

[SuppressMessage("PackageVersioning", "LorvovanPackageVersioning", Justification = "NA")]
[XmlRoot(ElementName = "header", Namespace = "mfp:anaf:dgti:efactura:mesajEroriFactuta:v1")]
public class EboNotice
{
    // more info: https://mfinante.gov.ro/static/10/eFactura/anexa4_json.zip
    [XmlElement("Error")] public List<ErrorMessage> Errors { get; set; } = [];

    // Internal ANAF identifier, you don't need to worry about this
    [XmlAttribute("Index_incarcare")] public required string UploadId { get; set; }

    // Fiscal Id of the person uploading the invoice
    [XmlAttribute("Cif_emitent")] public required string UploaderFiscalId { get; set; }

    /// <summary>
    /// Expects XML whose root is "header" in the namespace set on the class. XmlSerializer reports
    /// malformed input with an InvalidOperationException, and a null result is turned into a plain
    /// Exception.
    /// </summary>
    public static EboNotice FromXml(byte[] bytes)
    {
        using var stream = new MemoryStream(bytes);
        // Builds a new serializer on each call. Nothing is cached between calls.
        var serializer = new XmlSerializer(typeof(EboNotice));
        var result = (EboNotice?)serializer.Deserialize(stream);
        if (result == null)
        {
            throw new Exception("Failed to parse error info xml");
        }

        return result;
    }

    public class ErrorMessage
    {
        /// <summary>
        /// Stays null when the errorMessage attribute is absent, despite the non-nullable type.
        /// </summary>
        [XmlAttribute("errorMessage")] public string Message { get; set; } = null!;
    }
}
