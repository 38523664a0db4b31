/*
 * Classifies an XML file by reading only its root start tag. The root's local name must be a known
 * element, and the matching namespace must be declared on that same tag. The public overloads wrap
 * bytes in a MemoryStream and send every call to one private reader. They log any exception and
 * fall back to Unknown, so a parse failure never reaches the caller. GetMessageFormat then maps
 * the file format to a message format.
 */
using System.Xml;
using Serilog;

namespace Seldalia.Envoice;

public static class EnvoiceFiles
{
	public static EnvoiceMessageFormat GetMessageFormat(byte[] fileBytes)
	{
		using var stream = new MemoryStream(fileBytes);
		return GetMessageFormat(stream);
	}

	/// <summary>
	/// The caller's stream stays open, because XmlReaderSettings.CloseInput defaults to false, but
	/// its position moves past the root tag.
	/// </summary>
	public static EnvoiceMessageFormat GetMessageFormat(Stream stream)
	{
		EnvoiceMessageFormat? messageFormat = null;
		try
		{
			var fileFormat = GetFileFormatInternal(stream);
			messageFormat = MapFileFormatToMessageFormat(fileFormat);
		}

		catch (Exception ex)
		{
			Log.Error(ex, "Failed extracting document type");
		}
		return messageFormat ?? EnvoiceMessageFormat.Unknown;
	}

	public static EnvoiceFileFormat GetFileFormat(byte[] fileBytes)
	{
		using var stream = new MemoryStream(fileBytes);
		return GetFileFormat(stream);
	}

	public static EnvoiceFileFormat GetFileFormat(Stream stream)
	{
		EnvoiceFileFormat? fileType = null;
		try
		{
			fileType = GetFileFormatInternal(stream);
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Failed extracting file type");
		}
		return fileType ?? EnvoiceFileFormat.Unknown;
	}

	private static EnvoiceFileFormat GetFileFormatInternal(Stream stream)
	{
		// DtdProcessing.Ignore skips a DOCTYPE, where the default Prohibit would throw.
		XmlReaderSettings settings = new XmlReaderSettings()
		{
			IgnoreComments = true,
			IgnoreProcessingInstructions = true,
			IgnoreWhitespace = true,
			DtdProcessing = DtdProcessing.Ignore
		};
		using var xmlReader = XmlReader.Create(stream, settings);

		// skip until first element
		do
		{
		} while (xmlReader.NodeType != XmlNodeType.Element && xmlReader.Read());

		// The loop above stops at the first element or at the end of input. NodeType starts as
		// None, so Read runs at least once. Empty input, or input with no element, ends here as
		// Unknown.
		if (xmlReader.NodeType != XmlNodeType.Element)
		{
			return EnvoiceFileFormat.Unknown;
		}

		var elementName = xmlReader.LocalName;
		if (!EboConstants.XmlElements.AllElements.Contains(elementName))
		{
			return EnvoiceFileFormat.Unknown;
		}

		HashSet<string> nsSet = [];
		// Both default (xmlns=...) and prefixed (xmlns:p=...) declarations are collected. The
		// checks below ask only whether the namespace is declared on the root, not which prefix
		// the root uses, so <p:Invoice xmlns:p=...> matches as well.
		while (xmlReader.MoveToNextAttribute())
		{
			if (xmlReader.Prefix == "xmlns" ||
			    (xmlReader.Prefix == string.Empty && xmlReader.LocalName == "xmlns"))
			{
				nsSet.Add(xmlReader.Value);
			}
		}

		if (elementName == EboConstants.XmlElements.UblInvoice)
		{
			return nsSet.Contains(EboConstants.XmlNamespaces.UblInvoice)
				? EnvoiceFileFormat.UblInvoice
				: EnvoiceFileFormat.Unknown;
		}

		if (elementName == EboConstants.XmlElements.UblCreditNote)
		{
			return nsSet.Contains(EboConstants.XmlNamespaces.UblCreditNote)
				? EnvoiceFileFormat.UblCreditNote
				: EnvoiceFileFormat.Unknown;
		}

		if (elementName == EboConstants.XmlElements.Signature)
		{
			return nsSet.Contains(EboConstants.XmlNamespaces.Signature)
				? EnvoiceFileFormat.Signature
				: EnvoiceFileFormat.Unknown;
		}

		// A header root that matches neither the reply namespace nor the notice namespace falls
		// through to Unknown.
		if (elementName == EboConstants.XmlElements.AnafHeader)
		{
			if (nsSet.Contains(EboConstants.XmlNamespaces.DocumentReply))
			{
				return EnvoiceFileFormat.Reply;
			}

			if (nsSet.Contains(EboConstants.XmlNamespaces.Notice))
			{
				return EnvoiceFileFormat.Notice;
			}
		}

		return EnvoiceFileFormat.Unknown;
	}

	private static EnvoiceMessageFormat MapFileFormatToMessageFormat(EnvoiceFileFormat fileFormat) => 
		fileFormat switch
		{
			EnvoiceFileFormat.UblInvoice => EnvoiceMessageFormat.UblInvoice,
			EnvoiceFileFormat.UblCreditNote => EnvoiceMessageFormat.UblCreditNote,
			EnvoiceFileFormat.CiiInvoice => EnvoiceMessageFormat.CiiInvoice,
			EnvoiceFileFormat.Reply => EnvoiceMessageFormat.DocumentReply,
			EnvoiceFileFormat.Notice => EnvoiceMessageFormat.FaultedDocumentInfo,
			_ => EnvoiceMessageFormat.Unknown
		};
}
