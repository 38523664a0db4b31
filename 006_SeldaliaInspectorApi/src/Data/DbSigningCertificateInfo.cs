/*
 * Defines two certificate tables with matching fields. known_certificate also records a creation
 * time and a source, while registry_discovered_cert rows are built from an X509Certificate2. Both
 * are keyed by Thumbprint, and each spec sets that key and indexes it again.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Cryptography.X509Certificates;
using Microsoft.EntityFrameworkCore;
using Seldalia.InspectorApi.Data;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Seldalia.Utilities.Database;

namespace Seldalia.InspectorApi.Data;

[Table("known_certificate")]
public class DbKnownCertificate: ISigningCertificateInfo
{
	[Key]
	public required string Thumbprint { get; set; }
	public string SerialNumber { get; set; }
	public string? IssuerName { get; set; }
	public string? IssuerOrg { get; set; }
	public string? SubjectName { get; set; }
	public string? SubjectOrg { get; set; }
	public DateTime ValidFrom { get; set; }
	public DateTime ValidTo { get; set; }
	public string CertBase64 { get; set; }

	public DateTime CreatedAt { get; set; }
	public KnownCertificateSource Source { get; set; }
}

public class KnownCertificateSpec : IEntitySpec<DbKnownCertificate>
{
	public void Build(EntityTypeBuilder<DbKnownCertificate> entity)
	{
		// Because of this key, each certificate appears at most once; a repeated thumbprint
		// conflicts instead of adding a row.
		entity.HasKey(x => x.Thumbprint);
		entity.HasIndex(x => x.Thumbprint);
	}
}

[Table("registry_discovered_cert")]
public class DbRegistryDiscoveredCert: ISigningCertificateInfo
{
	public required string Thumbprint { get; set; }
    public required string SerialNumber { get; set; }
    public required string? IssuerName { get; set; }
    public required string? IssuerOrg { get; set; }
    public required string? SubjectName { get; set; }
    public required string? SubjectOrg { get; set; }
	public DateTime ValidFrom { get; set; }
    public DateTime ValidTo { get; set; }
    public required string CertBase64 { get; set; }

	/// <summary>
	/// Reads the certificate's details once through CertUtils.GetInfo and copies each of them into
	/// a new row. The row is not attached to any context here, so the caller must add and save it.
	/// </summary>
	public static DbRegistryDiscoveredCert FromCert(X509Certificate2 cert)
	{
		SigningCertificateInfo info = CertUtils.GetInfo(cert);
		return new DbRegistryDiscoveredCert()
		{
			Thumbprint = info.Thumbprint,
			CertBase64 = info.CertBase64,
			IssuerName = info.IssuerName,
			IssuerOrg = info.IssuerOrg,
			SerialNumber = info.SerialNumber,
			SubjectName = info.SubjectName,
			SubjectOrg = info.SubjectOrg,
			ValidFrom = info.ValidFrom,
			ValidTo = info.ValidTo,
		};
	}
}

public class RegistryDiscoveredCertSpec : IEntitySpec<DbRegistryDiscoveredCert>
{
	public void Build(EntityTypeBuilder<DbRegistryDiscoveredCert> entity)
	{
		// Thumbprint is the primary key, so adding a second row for a certificate already stored
		// causes a key conflict; the index covers the same column as the key.
		entity.HasKey(x => x.Thumbprint);
		entity.HasIndex(x => x.Thumbprint);
	}
}
