using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Seldalia.Tests;

/// <summary>
/// Builds the files of an SPV archive folder from the XML under data/ubl, signed with the test signer key.
/// </summary>
public static class TestData
{
    public static string Dir => Path.Combine(AppContext.BaseDirectory, "data");

    public static byte[] Ubl(string name) => File.ReadAllBytes(Path.Combine(Dir, "ubl", name));

    /// <summary>
    /// The sample invoice under another document id, so it is another message.
    /// </summary>
    public static byte[] Invoice(string documentId) =>
        Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(Ubl("invoice.xml")).Replace("SLD-2024-0042", documentId));

    public static X509Certificate2 Signer() =>
        X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(Dir, "certs", "seldalia-test-signer.pfx"), null);

    /// <summary>
    /// An XMLDSig signature whose one reference digest is the SHA-256 of the document, by the test signer or another.
    /// </summary>
    public static byte[] Sign(byte[] document, string documentName, X509Certificate2? signer = null)
    {
        using var cert = signer ?? Signer();
        var dsig = SignedXml.XmlDsigNamespaceUrl;
        var digest = Convert.ToBase64String(SHA256.HashData(document));
        var signedInfo = new XmlDocument { PreserveWhitespace = true };
        signedInfo.LoadXml($"""<SignedInfo xmlns="{dsig}"><CanonicalizationMethod Algorithm="{SignedXml.XmlDsigC14NTransformUrl}"/><SignatureMethod Algorithm="{SignedXml.XmlDsigRSASHA256Url}"/><Reference URI="{documentName}"><DigestMethod Algorithm="{SignedXml.XmlDsigSHA256Url}"/><DigestValue>{digest}</DigestValue></Reference></SignedInfo>""");
        var c14n = new XmlDsigC14NTransform();
        c14n.LoadInput(signedInfo);
        var canonical = (Stream)c14n.GetOutput(typeof(Stream));
        var value = cert.GetRSAPrivateKey()!.SignData(canonical, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var signature = $"""<?xml version="1.0" encoding="UTF-8"?><Signature xmlns="{dsig}">{signedInfo.DocumentElement!.OuterXml.Replace($" xmlns=\"{dsig}\"", "")}<SignatureValue>{Convert.ToBase64String(value)}</SignatureValue><KeyInfo><X509Data><X509Certificate>{Convert.ToBase64String(cert.RawData)}</X509Certificate></X509Data></KeyInfo></Signature>""";
        return Encoding.UTF8.GetBytes(signature);
    }

    public static byte[] Zip(params (string Name, byte[] Bytes)[] entries)
    {
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
        {
            foreach (var (name, bytes) in entries)
            {
                using var stream = zip.CreateEntry(name).Open();
                stream.Write(bytes);
            }
        }

        return ms.ToArray();
    }

    /// <summary>
    /// An archive folder: a signed invoice with an attachment; a second archive with a credit note, a reply, a
    /// notice, a text file and a nested archive holding another invoice; a loose invoice, a non-UBL XML and a
    /// broken invoice.
    /// </summary>
    public static string ImportFolder()
    {
        var dir = Directory.CreateTempSubdirectory("import-").FullName;
        var invoice = Ubl("invoice.xml");
        File.WriteAllBytes(Path.Combine(dir, "3100000001.zip"), Zip(
            ("4100000001.xml", invoice),
            ("semnatura_4100000001.xml", Sign(invoice, "4100000001.xml"))));
        File.WriteAllBytes(Path.Combine(dir, "3100000002.zip"), Zip(
            ("4100000002.xml", Ubl("credit-note.xml")),
            ("4100000003.xml", Ubl("reply.xml")),
            ("4100000004.xml", Ubl("notice.xml")),
            ("readme.txt", "not an e-invoice"u8.ToArray()),
            ("3100000003.zip", Zip(("4100000005.xml", Invoice("SLD-2024-0043"))))));
        File.WriteAllBytes(Path.Combine(dir, "4100000006.xml"), Invoice("SLD-2024-0044"));
        File.WriteAllBytes(Path.Combine(dir, "cii.xml"), Ubl("cii-invoice.xml"));
        File.WriteAllBytes(Path.Combine(dir, "broken.xml"), invoice[..(invoice.Length / 2)]);
        return dir;
    }
}
