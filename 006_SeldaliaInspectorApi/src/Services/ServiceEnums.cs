/*
 * Small enums naming attachment kinds and signature check outcomes, status and source, each
 * numbered from zero.
 */
namespace Seldalia.InspectorApi.Services;

public enum AttachmentType
{
    Pdf,
    Excel,
    Csv,
    Image
}

public enum SignatureCheckStatus
{
    Valid,
    Missing,
    Invalid
}

public enum SignatureSource
{
    Hash,
    Path
}

public enum SignatureStatus
{
    Valid,
    Invalid
}
