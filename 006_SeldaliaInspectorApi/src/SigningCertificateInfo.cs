/*
 * Holds the certificate details that CertUtils.GetInfo fills in. The thumbprint, serial number and
 * Base64 certificate must be set; the name fields stay null when the DN lacks that attribute, and
 * the dates are UTC.
 */
namespace Seldalia.InspectorApi;

public class SigningCertificateInfo : ISigningCertificateInfo
{
    public required string Thumbprint { get; set; }
    public required string SerialNumber { get; set; }
    public string? IssuerName { get; set; }
    public string? IssuerOrg { get; set; }
    public string? SubjectName { get; set; }
    public string? SubjectOrg { get; set; }
    public DateTime ValidFrom { get; set; }
    public DateTime ValidTo { get; set; }
    public required string CertBase64 { get; set; }
}
