/*
 * Turns UBL invoice and credit-note XML into EboInvoiceWithFiles, and writes one back out as UBL
 * invoice XML. The byte-array overloads wrap the bytes in a MemoryStream and call the Stream
 * overloads. Those deserialize the XML with XmlSerializer and pass the typed UBL object to
 * EboInvoice.FromUbl. ParseMessage picks the parser by message format.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UblSharp;
using Seldalia.Utilities;

namespace Seldalia.Envoice;

public static class EboParser
{
    public static EboInvoiceWithFiles ParseMessage(byte[] bytes, EnvoiceMessageFormat format)
    {
        using var stream = new MemoryStream(bytes);
        return ParseMessage(stream, format);
    }

    public static EboInvoiceWithFiles ParseMessage(Stream stream, EnvoiceMessageFormat format)
    {
        // Any format other than the two UBL kinds returns null instead of throwing, so callers
        // must check the result.
        return format switch
        {
            EnvoiceMessageFormat.UblInvoice => ParseInvoice(stream),
            EnvoiceMessageFormat.UblCreditNote => ParseCreditNote(stream),
            _ => null
        };
    }

    public static EboInvoiceWithFiles ParseInvoice(byte[] bytes)
    {
        using var stream = new MemoryStream(bytes);
        return ParseInvoice(stream);
    }

    public static EboInvoiceWithFiles ParseInvoice(Stream stream)
    {
        var xmlSerializer = new XmlSerializer(typeof(InvoiceType));
        // Malformed XML makes XmlSerializer throw InvalidOperationException; this check covers a
        // null or differently typed result.
        if (xmlSerializer.Deserialize(stream) is not InvoiceType invoice)
        {
            throw new Exception("Failed to parse invoice");
        }

        return EboInvoice.FromUbl(invoice);
    }

    public static EboInvoiceWithFiles ParseCreditNote(byte[] bytes)
    {
        using var stream = new MemoryStream(bytes);
        return ParseCreditNote(stream);
    }

    public static EboInvoiceWithFiles ParseCreditNote(Stream stream)
    {
        var xmlSerializer = new XmlSerializer(typeof(CreditNoteType));
        if (xmlSerializer.Deserialize(stream) is not CreditNoteType creditNote)
        {
            throw new Exception("Failed to parse credit note");
        }

        return EboInvoice.FromUbl(creditNote);
    }

    public static string SerializeInvoice(EboInvoiceWithFiles invoice)
    {
        var ublInvoice = EboInvoice.ToInvoiceUbl(invoice);
    
        var xmlSerializer = new XmlSerializer(typeof(InvoiceType));
        
        // The fixed cbc and cac prefixes replace the prefixes the serializer would otherwise
        // generate.
        var namespaces = new XmlSerializerNamespaces();
        namespaces.Add("cbc", EboConstants.XmlNamespaces.CommonBasicComponents2);
        namespaces.Add("cac", EboConstants.XmlNamespaces.CommonAggregateComponents);
        
        using var sw = new Utf8StringWriter();
        // The XmlWriter writes to a TextWriter, so the encoding named in the XML declaration comes
        // from sw, not from these settings.
        using var writer = XmlWriter.Create(sw, new XmlWriterSettings
        {
            Indent = true,
            Encoding = new System.Text.UTF8Encoding(false)
        });
        
        xmlSerializer.Serialize(writer, ublInvoice, namespaces);
        
        return sw.ToString();
    }
}
