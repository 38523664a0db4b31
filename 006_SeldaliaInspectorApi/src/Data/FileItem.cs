namespace Seldalia.InspectorApi.Data;

using Utilities;

/// <summary>
/// Common shape of stored file records.
/// </summary>
public interface IFileBaseTemplate
{
    string Hash { get; set; }
    int Depth { get; set; }
    string Path { get; set; }
    string RootKey { get; set; }
    string Key { get; set; }
}

/// <summary>
/// Unknown(0)
/// UblInvoiceXml(1)
/// UblCreditNoteXml(2)
/// CiiInvoiceXml(3)
/// ReplyXml(4)
/// NoticeXml(5)
/// SignatureXml(6)
/// GenericArchive(101)
/// MessageContainer(102)
/// </summary>
[DbEnum]
public enum FileType
{
    Unknown = 0,
    UblInvoiceXml = 1,
    UblCreditNoteXml = 2,
    CiiInvoiceXml = 3,
    ReplyXml = 4,
    NoticeXml = 5,
    SignatureXml = 6,
    GenericArchive = 101,
    MessageContainer = 102,
}

/// <summary>
/// Generic(0)
/// FailedRead(1) - File could not be opened/read under current sharing mode
/// UnsupportedExtension(2)
/// UnknownType(3)
/// FailedExtraction(4)
/// UnsupportedType(5) - Type is known, but isn't yet supported for extraction
/// </summary>
[DbEnum]
public enum FileErrorType
{
    Generic = 0,
    FailedRead = 1,
    UnsupportedExtension = 2,
    UnknownType = 3,
    FailedExtraction = 4,
    UnsupportedType = 5, // Known, but unsupported
}

/// <summary>
/// Unknown,
/// Unchanged
/// Edited
/// Created
/// Deleted
/// </summary>
[DbEnum]
public enum ComparedFileStatus
{
    Unknown,
    Unchanged,
    Edited,
    Created,
    Deleted,
}
