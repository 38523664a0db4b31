/*
 * Syncs the certificates bundled in InspectorResourceManager into the KnownCertificates table. Run
 * loads every existing row once, matches each bundled certificate to a row by thumbprint, creates
 * a row stamped with CreatedAt when there is no match, then overwrites its details from
 * CertUtils.GetInfo and marks it BuiltIn. Rows whose thumbprint is not bundled are not touched.
 * GetSeedHash gives one MD5 digest over all the bundled certificate bytes.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using Seldalia.Envoice;
using Seldalia.InspectorApi.Data;
using Seldalia.InspectorResources;
using Seldalia.UpdaterShared;
using Seldalia.Utilities;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi;

public class KnownCertsSeeder : ISeedRunner, IHashableSeedRunner
{
    private InspectorDbContext db;

    public KnownCertsSeeder(InspectorDbContext db)
    {
        this.db = db;
    }

    public int Order => 4;
    public bool AllowMultipleRuns => true;

    public string Key => nameof(KnownCertsSeeder);

    public async Task Run()
    {
        // The rows are loaded up front so that matching happens in memory rather than with one
        // query per certificate.
        var prev = await db.KnownCertificates.ToListAsync();
        foreach (var resource in InspectorResourceManager.GetCertificates())
        {
            var cert = X509CertificateLoader.LoadCertificate(resource.Bytes);
            var certInfo = CertUtils.GetInfo(cert);
            var record = prev.Where(r => r.Thumbprint == certInfo.Thumbprint).FirstOrDefault();
            if (record == null)
            {
                record = new DbKnownCertificate
                {
                    Thumbprint = certInfo.Thumbprint,
                    CreatedAt = DateTime.UtcNow
                };
                db.KnownCertificates.Add(record);
            }

            // These assignments run for new and existing rows alike, so an existing row with a
            // matching thumbprint is switched to BuiltIn and refreshed from the resource.
            record.Source = KnownCertificateSource.BuiltIn;
            record.CertBase64 = certInfo.CertBase64;
            record.SerialNumber = certInfo.SerialNumber;
            record.IssuerName = certInfo.IssuerName;
            record.IssuerOrg = certInfo.IssuerOrg;
            record.SubjectName = certInfo.SubjectName;
            record.SubjectOrg = certInfo.SubjectOrg;
            record.ValidFrom = certInfo.ValidFrom;
            record.ValidTo = certInfo.ValidTo;
        }

        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Each certificate's bytes are fed to MD5 in enumeration order, so reordering, adding or
    /// changing any certificate changes the hash.
    /// </summary>
    public string GetSeedHash()
    {
        var certs = InspectorResourceManager.GetCertificates();
        using var md5 = System.Security.Cryptography.MD5.Create();
        foreach (var resource in certs)
        {
            md5.TransformBlock(resource.Bytes, 0, resource.Bytes.Length, null, 0);
        }

        // TransformFinalBlock with an empty buffer finishes the digest, and only after that is
        // md5.Hash filled in.
        md5.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
        Guard.NotNull(md5.Hash, "md5.Hash");
        // A 16-byte MD5 digest encodes to a Base64 string of 24 characters.
        return Convert.ToBase64String(md5.Hash);
    }

}
