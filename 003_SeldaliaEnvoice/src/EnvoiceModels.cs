/*
 * Maps UBL document references, billing references and addresses into plain models, and maps
 * references back to UBL, trimming text values on the way in. Embedded attachment bytes are kept
 * out of the models. EboDocumentReferenceWithAttachment.FromUbl moves them into a caller-supplied
 * dictionary keyed by MakeFileKey and keeps only an EboAttachment that holds the key. ToUbl reads
 * the bytes back from that dictionary. An attachment survives a round trip only if the caller
 * passes the same index and dictionary in both directions.
 */
using System.Diagnostics.CodeAnalysis;
using Seldalia.Utilities;
using UblSharp.CommonAggregateComponents;
using UblSharp.UnqualifiedDataTypes;

namespace Seldalia.Envoice;

[SuppressMessage("PackageVersioning", "LorvovanPackageVersioning", Justification = "NA")]
public class EboEmbeddedFile
{
    /// <summary>
    /// Matches the FileKey of the EboAttachment built for the same reference, and is the dictionary
    /// key in the file bucket.
    /// </summary>
    public required string Key { get; set; }

    public required byte[] Content { get; set; }

    public required string FileName { get; set; }

    public required string MimeType { get; set; }

    /// <summary>
    /// Set from the byte length of Content when FromUbl builds the file. It is not recomputed if
    /// Content changes.
    /// </summary>
    public int Size { get; set; }
}

[SuppressMessage("PackageVersioning", "LorvovanPackageVersioning", Justification = "NA")]
public class EboDocumentReference
{
    public required EboIdWithScheme Id { get; set; }

    public string? TypeCode { get; set; }

    public string? Description { get; set; }

    /// <summary>
    /// Keeps only the first description. A missing type code or description leaves the property
    /// null.
    /// </summary>
    public static EboDocumentReference FromUbl(DocumentReferenceType docRef)
    {
        return new EboDocumentReference
        {
            Id = EboIdWithScheme.FromUbl(docRef.ID),
            TypeCode = docRef.DocumentTypeCode?.Value?.Trim(),
            Description = docRef.DocumentDescription?.FirstOrDefault<TextType>()?.Value?.Trim()
        };
    }
}

[SuppressMessage("PackageVersioning", "LorvovanPackageVersioning", Justification = "NA")]
public class EboDocumentReferenceWithAttachment : EboDocumentReference
{
    public string? ExternalUrl { get; set; }
    public EboAttachment? Attachment { get; set; }

    /// <summary>
    /// For example, index 2 and refId "INV-7" give "2-INV-7".
    /// </summary>
    public static string MakeFileKey(int index, string refId)
    {
        return $"{index}-{refId}";
    }

    public static EboDocumentReferenceWithAttachment FromUbl(DocumentReferenceType docRef,
        int index,
        Dictionary<string, EboEmbeddedFile> fileBucket)
    {
        // Reuses the base mapping. Its fields are then copied one by one into the derived object
        // below, because the base method returns the base type.
        var doc = EboDocumentReference.FromUbl(docRef);

        // handle attachment
        EboAttachment? attachment = null;
        // Tests the backing fields, so only an attachment that actually carries bytes is recorded.
        // Otherwise Attachment stays null and the bucket is left untouched.
        if (docRef.Attachment?.__EmbeddedDocumentBinaryObject?.__Value != null)
        {
            var binaryObject = docRef.Attachment.EmbeddedDocumentBinaryObject;
            var key = MakeFileKey(index, doc.Id.Id);
            attachment = new EboAttachment
            {
                FileName = binaryObject.filename,
                MimeType = binaryObject.mimeCode,
                Size = binaryObject.Value.Length,
                FileKey = key
            };
            var embeddedFile = new EboEmbeddedFile
            {
                Size = attachment.Size,
                Content = binaryObject.Value,
                FileName = attachment.FileName,
                MimeType = attachment.MimeType,
                Key = key
            };
            // Dictionary.Add throws ArgumentException if the key is already present, for example
            // when the same index and id are passed twice.
            fileBucket.Add(key, embeddedFile);
        }

        return new EboDocumentReferenceWithAttachment
        {
            Id = doc.Id,
            TypeCode = doc.TypeCode,
            Description = doc.Description,
            ExternalUrl = docRef.Attachment?.ExternalReference?.URI?.Value?.Trim().NullIfWhitespace(),
            Attachment = attachment
        };
    }

    /// <summary>
    /// Writes only Id.Id, so the id scheme is not carried back. TypeCode and Description are
    /// omitted when null. eboDoc.Attachment is not read: embedded bytes come only from fileBucket.
    /// </summary>
    public static DocumentReferenceType ToUbl(EboDocumentReferenceWithAttachment eboDoc,
        int index,
        Dictionary<string, EboEmbeddedFile> fileBucket)
    {
        var outDoc = new DocumentReferenceType
        {
            ID = new IdentifierType
            {
                Value = eboDoc.Id.Id
            },
            DocumentTypeCode = eboDoc.TypeCode == null ? null : new CodeType
            {
                Value = eboDoc.TypeCode
            },
            DocumentDescription = eboDoc.Description == null
                ? null
                : [
                    new TextType
                    {
                        Value = eboDoc.Description
                    }
                ]
        };
        if (!string.IsNullOrWhiteSpace(eboDoc.ExternalUrl))
        {
            // The ??= here and below lets an external URL and an embedded file share one
            // AttachmentType. With neither, Attachment stays null.
            outDoc.Attachment ??= new AttachmentType();
            outDoc.Attachment.ExternalReference = new ExternalReferenceType
            {
                URI = new IdentifierType
                {
                    Value = eboDoc.ExternalUrl
                }
            };
        }

        // Must produce the same key as FromUbl did, so the index has to match. A different index
        // finds nothing, and the file is left out without any error.
        var key = MakeFileKey(index, eboDoc.Id.Id);
        if (fileBucket.ContainsKey(key))
        {
            var embeddedFile = fileBucket[key];
            outDoc.Attachment ??= new AttachmentType();
            outDoc.Attachment.EmbeddedDocumentBinaryObject = new BinaryObjectType
            {
                Value = embeddedFile.Content,
                filename = embeddedFile.FileName,
                mimeCode = embeddedFile.MimeType
            };
        }

        return outDoc;
    }
}

[SuppressMessage("PackageVersioning", "LorvovanPackageVersioning", Justification = "NA")]
public class EboInvoiceReference
{
    public required string InvoiceId { get; set; }

    public DateOnly? IssueDate { get; set; }

    /// <summary>
    /// A reference whose InvoiceDocumentReference or ID is null will throw here; only blank id
    /// values are skipped. A missing issue date leaves IssueDate null.
    /// </summary>
    public static List<EboInvoiceReference> FromUblList(List<BillingReferenceType> ublList)
    {
        return ublList.Select(r => r.InvoiceDocumentReference).Where(r => !r.ID.Value.IsNullOrWhitespace()).Select(r =>
            new EboInvoiceReference
            {
                InvoiceId = r.ID.Value,
                IssueDate = r.IssueDate?.Value.NullIfDefault().ToDateOnly()
            }).ToList();
    }

    /// <summary>
    /// A null or empty list gives null rather than an empty list, so no billing reference is
    /// emitted. Entry order is preserved otherwise.
    /// </summary>
    public static List<BillingReferenceType>? ToUblList(List<EboInvoiceReference>? list)
    {
        if (list is not { Count: > 0 })
        {
            return null;
        }

        return list.Select(r => new BillingReferenceType
        {
            InvoiceDocumentReference = new DocumentReferenceType
            {
                ID = new IdentifierType
                {
                    Value = r.InvoiceId
                },
                IssueDate = r.IssueDate.HasValue ? (DateType)r.IssueDate.Value.ToDateTime() : null
            }
        }).ToList();
    }
}

[SuppressMessage("PackageVersioning", "LorvovanPackageVersioning", Justification = "NA")]
public class EboAttachment
{
    public required string MimeType { get; init; }
    public required string FileName { get; init; }
    public int Size { get; init; }
    /// <summary>
    /// The key of the matching EboEmbeddedFile in the file bucket.
    /// </summary>
    public required string FileKey { get; set; }
}

[SuppressMessage("PackageVersioning", "LorvovanPackageVersioning", Justification = "NA")]
public class EboAddress
{
    public string? StreetName { get; init; }
    public string? AdditionalStreetName { get; init; }
    public string? CityName { get; init; }
    public string? PostalZone { get; init; }
    public string? CountrySubentity { get; init; }
    public required string CountryCode { get; init; }

    public List<string> ExtraLines { get; set; } = [];

    /// <summary>
    /// Country and its IdentificationCode are dereferenced without null checks, so an address
    /// without them throws. Absent optional parts stay null.
    /// </summary>
    public static EboAddress FromUbl(AddressType address)
    {
        Guard.NotNull(address);

        return new EboAddress
        {
            StreetName = address.StreetName?.Value?.Trim(),
            AdditionalStreetName = address.AdditionalStreetName?.Value?.Trim(),
            CityName = address.CityName?.Value?.Trim(),
            PostalZone = address.PostalZone?.Value?.Trim(),
            CountrySubentity = address.CountrySubentity?.Value?.Trim(),
            CountryCode = address.Country.IdentificationCode.Value.Trim(),
            ExtraLines = (address.AddressLine ?? [])
                .Select(r => r.Line?.Value)
                .Where(r => r != null)
                .Select(r => r!.Trim())
                .ToList()
        };
    }
}
