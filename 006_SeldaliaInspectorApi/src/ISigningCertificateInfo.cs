/*
 * Describes the fields kept for a signing certificate; both organisation fields are optional.
 */
namespace Seldalia.InspectorApi;

public interface ISigningCertificateInfo
{
    string Thumbprint { get; set; }
    string SerialNumber { get; set; }
    string IssuerName { get; set; }
    string? IssuerOrg { get; set; }
    string SubjectName { get; set; }
    string? SubjectOrg { get; set; }
    DateTime ValidFrom { get; set; }
    DateTime ValidTo { get; set; }
    string CertBase64 { get; set; }
}
