/*
 * Maps XML replies and XML digital signatures to plain objects with XmlSerializer. EboReply reads
 * and writes a header root in a fixed namespace that carries an upload index and a message as
 * attributes. XmlSignature and the classes nested in it only read a Signature element's signed
 * info, signature value and X.509 key data.
 */
using System.Xml;
using System.Xml.Serialization;
using Seldalia.Utilities;
using Serilog;
using Serilog.Context;

namespace Seldalia.Envoice;

[XmlRoot(ElementName = "header", Namespace = "mfp:anaf:dgti:spv:reqMesaj:v1")]
public class EboReply
{
	[XmlAttribute("index_incarcare")]
	public string? UploadId { get; set; }

	[XmlAttribute("message")]
	public string? MessageBody { get; set; }

	public static EboReply FromXml(byte[] bytes)
	{
		using var memoryStream = new MemoryStream(bytes);

		var serializer = new XmlSerializer(typeof(EboReply));
		// Deserialize throws InvalidOperationException when the bytes are not well-formed XML or
		// the root is not header in the expected namespace; the null check covers a null result.
		EboReply? deserialized = (EboReply?)serializer.Deserialize(memoryStream);
		return deserialized ?? throw new Exception("Failed to parse reply xml");
	}

	public static string ToXml(EboReply reply)
	{
		using var sw = new Utf8StringWriter();

		XmlWriterSettings settings = new()
		{
			Indent = true,
			Encoding = new System.Text.UTF8Encoding(false)
		};
		using XmlWriter writer = XmlWriter.Create(sw, settings);

		// Passing true writes standalone="yes" into the XML declaration.
		writer.WriteStartDocument(true);

		XmlSerializerNamespaces removeNamespaces = new();
		// Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding its
		// default xsi and xsd declarations, so only the root's own namespace is written.
		removeNamespaces.Add(string.Empty, string.Empty);

		XmlSerializer serializer = new XmlSerializer(typeof(EboReply));
		serializer.Serialize(writer, reply, removeNamespaces);

		return sw.ToString();
	}
}

/// <summary>
/// Mirrors the XML-DSig Signature element, with each property bound to the one child element named
/// in its attribute.
/// </summary>
[XmlRoot("Signature", Namespace = "http://www.w3.org/2000/09/xmldsig#")]
public class XmlSignature
{
	[XmlElement("SignedInfo")]
	public XmlSignedInfo XmlSignedInfo { get; set; }

	[XmlElement("SignatureValue")]
	public string SignatureValue { get; set; }

	[XmlElement("KeyInfo")]
	public XmlSigKeyInfo XmlSigKeyInfo { get; set; }

	public static XmlSignature FromXml(byte[] bytes)
	{
		using var memoryStream = new MemoryStream(bytes);

		var serializer = new XmlSerializer(typeof(XmlSignature));
		// Deserialize throws on malformed XML or when the root is not Signature in the XML-DSig
		// namespace.
		XmlSignature? deserialized = (XmlSignature?)serializer.Deserialize(memoryStream);
		return deserialized ?? throw new Exception("");
	}
}

public class XmlSignedInfo
{
	[XmlElement("CanonicalizationMethod")]
	public XmlSigAlgorithmMethod CanonicalizationMethod { get; set; }

	[XmlElement("SignatureMethod")]
	public XmlSigAlgorithmMethod SignatureMethod { get; set; }

	[XmlElement("Reference")]
	public XmlSigReference XmlSigReference { get; set; }
}

public class XmlSigAlgorithmMethod
{
	[XmlAttribute("Algorithm")]
	public string Algorithm { get; set; }
}

public class XmlSigReference
{
	[XmlAttribute("URI")]
	public string Uri { get; set; }

	[XmlElement("DigestMethod")]
	public XmlSigAlgorithmMethod DigestMethod { get; set; }

	[XmlElement("DigestValue")]
	public string DigestValue { get; set; }
}

public class XmlSigKeyInfo
{
	[XmlElement("X509Data")]
	public XmlSigX509Data XmlSigX509Data { get; set; }
}

public class XmlSigX509Data
{
	[XmlElement("X509SubjectName")]
	public string X509SubjectName { get; set; }

	[XmlElement("X509Certificate")]
	public string X509Certificate { get; set; }
}
