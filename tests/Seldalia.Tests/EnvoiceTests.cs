/*
 * These tests run the Envoice parsing and conversion code on the sample files in data/ubl beside
 * the test binary. They cover telling formats apart, EboParser reading an invoice and a credit
 * note into its models with their embedded files, Invoice.FromEbo building totals, display lines,
 * addresses and party keys, and SerializeInvoice writing CIUS-RO UBL. Ctx supplies the default
 * measurement, VATEX and country tables as the lookup maps FromEbo uses, with the chosen API
 * flags. Most expected figures are worked out from the sample invoice's amounts.
 */
using System.Text;
using System.Xml.Linq;
using Seldalia.Envoice;
using Seldalia.SharedResources;
using Seldalia.Utilities;
using Xunit;

namespace Seldalia.Tests;

public class EnvoiceTests
{
    /// <summary>
    /// The UBL basic and aggregate component namespaces, used to build XNames when reading the
    /// serialized XML.
    /// </summary>
    private const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    private const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";

    private static byte[] Ubl(string name) =>
        File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "data", "ubl", name));

    /// <summary>
    /// Each default table is copied into its model type and keyed by its code, or by the ISO code
    /// for countries. Only the flags change between calls.
    /// </summary>
    private static InvoiceBuilderCtx Ctx(List<EnvoiceApiFlag> flags) =>
        new InvoiceBuilderCtxFactory(
            DefaultMeasurementsReader.Read().ToDictionary(m => m.Code, m => new Measurement
            {
                Code = m.Code, NameTheirsEn = m.NameTheirsEn, NameTheirsRo = m.NameTheirsRo, NameOursEn = m.NameOursEn,
                NameOursRo = m.NameOursRo, AbbreviationRo = m.AbbreviationRo, AbbreviationEn = m.AbbreviationEn
            }),
            DefaultVatexReader.Read().ToDictionary(v => v.Code, v => new VatexCode
            {
                Code = v.Code, NameRo = v.NameRo!, NameEn = v.NameEn!, DescriptionRo = v.DescriptionRo, DescriptionEn = v.DescriptionEn
            }),
            DefaultCountriesReader.Read().ToDictionary(c => c.IsoCode, c => new Country
            {
                IsoCode = c.IsoCode, RomanianShort = c.RomanianShort, RomanianLong = c.RomanianLong
            })
        ).Build(flags);

    /// <summary>
    /// The root name and namespace decide both results. A CII invoice is unknown in both, and a
    /// signature file has a file format but no message format.
    /// </summary>
    [Theory]
    [InlineData("invoice.xml", EnvoiceFileFormat.UblInvoice, EnvoiceMessageFormat.UblInvoice)]
    [InlineData("credit-note.xml", EnvoiceFileFormat.UblCreditNote, EnvoiceMessageFormat.UblCreditNote)]
    [InlineData("reply.xml", EnvoiceFileFormat.Reply, EnvoiceMessageFormat.DocumentReply)]
    [InlineData("notice.xml", EnvoiceFileFormat.Notice, EnvoiceMessageFormat.FaultedDocumentInfo)]
    [InlineData("signature.xml", EnvoiceFileFormat.Signature, EnvoiceMessageFormat.Unknown)]
    [InlineData("cii-invoice.xml", EnvoiceFileFormat.Unknown, EnvoiceMessageFormat.Unknown)]
    public void Formats_AreToldApartByRootAndNamespace(string file, EnvoiceFileFormat fileFormat, EnvoiceMessageFormat messageFormat)
    {
        Assert.Equal(fileFormat, EnvoiceFiles.GetFileFormat(Ubl(file)));
        Assert.Equal(messageFormat, EnvoiceFiles.GetMessageFormat(Ubl(file)));
    }

    [Fact]
    public void BrokenInput_IsUnknown_AndFailsToParse()
    {
        // These bytes start like a ZIP header and are not XML, so neither format is recognised.
        var notXml = Encoding.UTF8.GetBytes("PK\u0003\u0004 not xml");
        var invoice = Ubl("invoice.xml");
        var truncated = invoice[..(invoice.Length / 2)];

        Assert.Equal(EnvoiceFileFormat.Unknown, EnvoiceFiles.GetFileFormat(notXml));
        Assert.Equal(EnvoiceMessageFormat.Unknown, EnvoiceFiles.GetMessageFormat(notXml));
        // Only the root is read to tell the format, so a truncated invoice still looks like one.
        Assert.Equal(EnvoiceFileFormat.UblInvoice, EnvoiceFiles.GetFileFormat(truncated));
        // Full parsing meets the cut-off document and throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => EboParser.ParseInvoice(truncated));
        // ParseMessage gives null for the reply format even though the sample reply is whole.
        Assert.Null(EboParser.ParseMessage(Ubl("reply.xml"), EnvoiceMessageFormat.DocumentReply));
    }

    [Fact]
    public void ParseMessage_ReadsTheInvoice()
    {
        // Returns the parsed model together with the embedded files it extracted.
        var (inv, files) = EboParser.ParseMessage(Ubl("invoice.xml"), EnvoiceMessageFormat.UblInvoice);

        Assert.Equal(("SLD-2024-0042", EnvoiceMessageFormat.UblInvoice, EboDocumentType.Invoice), (inv.Id, inv.SourceFormat, inv.DocumentType));
        Assert.Equal((new DateOnly(2024, 3, 15), new DateOnly(2024, 4, 14), (DateOnly?)null), (inv.IssueDate, inv.DueDate, inv.TaxPointDate));
        // No tax currency is given in the sample, so TaxCurrencyCode is null rather than a copy of
        // the document currency.
        Assert.Equal(("RON", (string?)null), (inv.DocumentCurrencyCode, inv.TaxCurrencyCode));
        Assert.Equal(["Factura emisa conform contractului CTR-12/2024."], inv.Notes);
        Assert.Equal(("REF-CLIENT-7", "CTR-12/2024", "PO-778", (string?)null, "Plata in 30 de zile"),
            (inv.BuyerReference, inv.ContractReference, inv.OrderBuyerReference, inv.OrderSellerReference, inv.PaymentTermsNote));

        Assert.Equal(("RO18590664", "VAT", "EXEMPLU SOFTWARE SRL", "J40/12345/2015", "Capital social 200 lei"),
            (inv.Seller.TaxId, inv.Seller.TaxScheme, inv.Seller.LegalName, inv.Seller.LegalId, inv.Seller.LegalForm));
        Assert.Equal(("SECTOR1", "RO-B", "RO"), (inv.Seller.PostalAddress.CityName, inv.Seller.PostalAddress.CountrySubentity, inv.Seller.PostalAddress.CountryCode));
        Assert.Equal("facturare@exemplu-software.ro", inv.Seller.Contact!.Email);
        // The buyer has only a legal id and no tax id, and a party with no contact gets a null
        // Contact.
        Assert.Equal(((string?)null, "42075190", "CLIENT DEMO SRL"), (inv.Buyer.TaxId, inv.Buyer.LegalId, inv.Buyer.LegalName));
        Assert.Null(inv.Buyer.Contact);

        var pay = Assert.Single(inv.PaymentMeans);
        Assert.Equal(("42", "RO49AAAA1B31007593840000", "EXEMPLU SOFTWARE SRL"), (pay.Code, pay.FinancialAccountId, pay.FinancialAccountName));

        var t = inv.MonetaryTotal;
        // The totals chain: a line total of 1250 less the 100 allowance gives 1150 before tax.
        // Adding 188.50 tax gives 1338.50, and taking off 38.50 prepaid leaves 1300 payable.
        Assert.Equal([1250.00m, 1150.00m, 1338.50m, 100.00m, 0m, 38.50m, 0m, 1300.00m],
            new[] { t.LineTotalAmount, t.TaxExclusiveAmount, t.TaxInclusiveAmount, t.AllowanceTotalAmount, t.ChargeTotalAmount, t.PrepaidAmount, t.PayableRoundingAmount, t.PayableAmount }.Select(a => a.Value));
        // A zero charge total still carries its currency code.
        Assert.Equal("RON", t.ChargeTotalAmount.CurrencyCode);
        Assert.Equal((188.50m, 188.50m), (inv.TaxBreakdown.TaxTotal.Value, inv.TaxBreakdown.LocalCurrencyTaxTotal.Value));
        // 850 × 19% = 161.50 and 300 × 9% = 27.00. Their sum of 188.50 matches the tax total, and
        // 850 + 300 matches the 1150 taxable base.
        Assert.Equal([(850.00m, 161.50m, "S", 19.00m), (300.00m, 27.00m, "S", 9.00m)],
            inv.TaxBreakdown.Subtotals.Select(s => (s.TaxableAmount.Value, s.TaxAmount.Value, s.TaxCategory.TaxCategoryId, s.TaxCategory.Percent)));

        var allowance = Assert.Single(inv.AllowanceCharges);
        Assert.Equal((false, "95", "Reducere comerciala", 100.00m, 19.00m), (allowance.IsCharge, allowance.ReasonCode, allowance.Reason, allowance.Amount.Value, allowance.TaxCategory!.Percent));

        Assert.Equal(2, inv.Lines.Count);
        var (l1, l2) = (inv.Lines[0], inv.Lines[1]);
        Assert.Equal(("1", 10m, "H87", 950.00m, 100.00m, 1m), (l1.Id, l1.InvoicedQuantity.Value, l1.InvoicedQuantity.Code, l1.LineAmount.Value, l1.Price.PriceAmount.Value, l1.Price.BaseQuantity!.Value));
        Assert.Equal(("Licenta software", "Licenta anuala, 1 utilizator", "LIC-01", (string?)null), (l1.Product.Name, l1.Product.Description, l1.Product.SellerId, l1.Product.BuyerId));
        Assert.Equal(("48000000-8", "STI"), (l1.Product.CommodityClassifications.Single().Code, l1.Product.CommodityClassifications.Single().ListId));
        var lineAllowance = Assert.Single(l1.AllowanceCharges);
        Assert.Equal(("Discount volum", 50.00m), (lineAllowance.Reason, lineAllowance.Amount.Value));
        // The line allowance has no tax category, unlike the document allowance above.
        Assert.Null(lineAllowance.TaxCategory);
        Assert.Equal(("2", 2.5m, "KGM", 300.00m, 9.00m), (l2.Id, l2.InvoicedQuantity.Value, l2.InvoicedQuantity.Code, l2.LineAmount.Value, l2.Product.TaxCategory.Percent));
        // BaseQuantity is null when the sample line gives none, not a default of 1.
        Assert.Null(l2.Price.BaseQuantity);

        var doc = Assert.Single(inv.AdditionalDocuments);
        Assert.Equal(("Anexa1", "Deviz lucrari"), (doc.Id.Id, doc.Description));
        // FileKey is the key under which the embedded content appears among the returned files.
        Assert.Equal(("anexa.txt", "text/plain", 47, "0-Anexa1"), (doc.Attachment!.FileName, doc.Attachment.MimeType, doc.Attachment.Size, doc.Attachment.FileKey));
        var file = Assert.Single(files);
        // The decoded text is 47 bytes including the trailing newline, matching the Size read
        // above.
        Assert.Equal(("0-Anexa1", "Anexa la factura SLD-2024-0042: deviz lucrari.\n"), (file.Key, Encoding.UTF8.GetString(file.Content)));
    }

    [Fact]
    public void ParseMessage_ReadsTheCreditNote()
    {
        var (cn, files) = EboParser.ParseMessage(Ubl("credit-note.xml"), EnvoiceMessageFormat.UblCreditNote);

        Assert.Equal(("SLD-2024-0051", EnvoiceMessageFormat.UblCreditNote, EboDocumentType.CreditNote, new DateOnly(2024, 3, 28)),
            (cn.Id, cn.SourceFormat, cn.DocumentType, cn.IssueDate));
        // The credit note lists the invoice it corrects, with that invoice's issue date.
        var previous = Assert.Single(cn.PreviousInvoices);
        Assert.Equal(("SLD-2024-0042", (DateOnly?)new DateOnly(2024, 3, 15)), (previous.InvoiceId, previous.IssueDate));
        Assert.Equal(("RO18590664", "42075190"), (cn.Seller.TaxId, cn.Buyer.LegalId));
        var line = Assert.Single(cn.Lines);
        Assert.Equal((2m, "H87", 200.00m), (line.InvoicedQuantity.Value, line.InvoicedQuantity.Code, line.LineAmount.Value));
        // 200 × 19% = 38 tax, giving 238 payable.
        Assert.Equal((38.00m, 238.00m), (cn.TaxBreakdown.TaxTotal.Value, cn.MonetaryTotal.PayableAmount.Value));
        // A credit note without payment means or attachments yields empty collections, not null.
        Assert.Empty(cn.PaymentMeans);
        Assert.Empty(files);
    }

    [Fact]
    public void FromEbo_ComputesTotalsLinesAndAddresses()
    {
        var invoice = Invoice.FromEbo(Ctx([]), EboParser.ParseInvoice(Ubl("invoice.xml")).Invoice);

        var t = invoice.Totals;
        // LineTotal here is 1150, after the document allowance, whereas the parsed
        // MonetaryTotal.LineTotalAmount is 1250.
        Assert.Equal([1150.00m, 188.50m, 1338.50m, 38.50m, 1300.00m, 188.50m, 0m],
            [t.LineTotal, t.TaxTotal, t.DocumentTotal, t.PrepaidAmount, t.PayableAmount, t.LocalCurrencyTaxTotal, t.PayableRoundingAmount]);
        // The document is in RON and both tax totals are 188.50, so the derived rate is 1.
        Assert.Equal(1m, t.DerivedExchangeRate);
        // The quantities 10 and 2.5 need one decimal, and the VAT amounts shown on the lines need
        // none.
        Assert.Equal((1, 0), (invoice.LinesQuantityDecimals, invoice.LinesVatDecimals));

        // Line allowances and the document allowance become lines of their own; the first line
        // shows its amount before the allowance.
        Assert.Equal([("1", 1000.00m, 100.00m), ("1.1", -50.00m, -50.00m), ("2", 300.00m, 120.00m), ("inv.1", -100.00m, -100.00m)],
            invoice.Lines.Select(l => (l.Id, l.Display.Amount, l.Display.Price)));
        // The document allowance line's VAT is -(100 × 19%) = -19.00.
        Assert.Equal(-19.00m, invoice.Lines[3].Display.VatAmount);

        var address = invoice.Seller.Address;
        // The address codes are resolved through the Ctx tables: RO becomes the country name, and
        // RO-B and SECTOR1 keep their codes next to their names.
        Assert.Equal(("Str. Academiei nr. 14", "România"), (address.StreetName, address.Country.Name));
        Assert.Equal(new CodeOrValue("RO-B", "București"), address.CountrySubentity);
        Assert.Equal(new CodeOrValue("SECTOR1", "Sector 1"), address.City);
    }

    /// <summary>
    /// With no flags both parties are keyed by fiscal id without the RO prefix. External gives the
    /// buyer an "ext--" key; adding SelfBilling gives it to the seller instead, with the
    /// RO-prefixed id in the key. FiscalId keeps the document's value in every case.
    /// </summary>
    [Theory]
    [InlineData(new EnvoiceApiFlag[0], "18590664", PartyKeyType.FiscalId, "42075190", PartyKeyType.FiscalId)]
    [InlineData(new[] { EnvoiceApiFlag.External }, "18590664", PartyKeyType.FiscalId, "ext--42075190", PartyKeyType.External)]
    [InlineData(new[] { EnvoiceApiFlag.External, EnvoiceApiFlag.SelfBilling }, "ext--RO18590664", PartyKeyType.External, "42075190", PartyKeyType.FiscalId)]
    public void FromEbo_KeysParties_ExternalOnTheOtherSide(EnvoiceApiFlag[] flags, string sellerKey, PartyKeyType sellerType, string buyerKey, PartyKeyType buyerType)
    {
        var invoice = Invoice.FromEbo(Ctx([.. flags]), EboParser.ParseInvoice(Ubl("invoice.xml")).Invoice);

        Assert.Equal((sellerKey, sellerType, "RO18590664"), (invoice.Seller.Key, invoice.Seller.KeyType, invoice.Seller.FiscalId));
        Assert.Equal((buyerKey, buyerType, "42075190"), (invoice.Buyer.Key, invoice.Buyer.KeyType, invoice.Buyer.FiscalId));
    }

    [Fact]
    public void SerializeInvoice_WritesCiusRoUbl_OnlyForInvoices()
    {
        // The sample invoice is parsed and then serialized again, and the output XML is read back
        // for the checks.
        var xml = XDocument.Parse(EboParser.SerializeInvoice(EboParser.ParseInvoice(Ubl("invoice.xml"))));
        var root = xml.Root!;

        Assert.Equal(XName.Get("Invoice", "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2"), root.Name);
        Assert.Equal("urn:cen.eu:en16931:2017#compliant#urn:efactura.mfinante.ro:CIUS-RO:1.0.1", root.Element(XName.Get("CustomizationID", Cbc))!.Value);
        Assert.Equal(("2024-03-15", "380"), (root.Element(XName.Get("IssueDate", Cbc))!.Value, root.Element(XName.Get("InvoiceTypeCode", Cbc))!.Value));
        Assert.Equal("1300.00", root.Element(XName.Get("LegalMonetaryTotal", Cac))!.Element(XName.Get("PayableAmount", Cbc))!.Value);
        // Tax totals are left for the caller to build, so none are written.
        Assert.Null(root.Element(XName.Get("TaxTotal", Cac)));
        // The serializer writes the two lines of the parsed model. It does not add the extra
        // allowance lines that FromEbo creates.
        Assert.Equal(2, root.Elements(XName.Get("InvoiceLine", Cac)).Count());
        var embedded = root.Descendants(XName.Get("EmbeddedDocumentBinaryObject", Cbc)).Single();
        // The attachment content is written back as base64 under its original file name.
        Assert.Equal(("anexa.txt", "QW5leGEgbGEgZmFjdHVyYSBTTEQtMjAyNC0wMDQyOiBkZXZpeiBsdWNyYXJpLgo="), ((string)embedded.Attribute("filename")!, embedded.Value));

        var creditNote = EboParser.ParseCreditNote(Ubl("credit-note.xml"));
        // Serialization is refused for the credit note's source format.
        Assert.Throws<EnumNotSupportedException<EnvoiceMessageFormat>>(() => EboParser.SerializeInvoice(creditNote));
    }

    [Fact]
    public void SerializeInvoice_KeepsOrderProjectAccountingDeliveryAndLineReferences()
    {
        var source = Encoding.UTF8.GetString(Ubl("invoice.xml"))
            .Replace("<cbc:ID>PO-778</cbc:ID>", "<cbc:ID>PO-778</cbc:ID><cbc:SalesOrderID>SO-9</cbc:SalesOrderID>")
            .Replace("<cbc:BuyerReference>", "<cbc:AccountingCost>CC-7</cbc:AccountingCost><cbc:BuyerReference>")
            .Replace("<cac:AccountingSupplierParty>", "<cac:ProjectReference><cbc:ID>PRJ-3</cbc:ID></cac:ProjectReference><cac:AccountingSupplierParty>")
            .Replace("<cac:PaymentMeans>", "<cac:Delivery><cbc:ActualDeliveryDate>2024-03-10</cbc:ActualDeliveryDate></cac:Delivery><cac:PaymentMeans>")
            .Replace("<cbc:LineExtensionAmount currencyID=\"RON\">300.00</cbc:LineExtensionAmount>", "<cbc:LineExtensionAmount currencyID=\"RON\">300.00</cbc:LineExtensionAmount><cbc:AccountingCost>CC-8</cbc:AccountingCost>"
                + "<cac:InvoicePeriod><cbc:StartDate>2024-03-01</cbc:StartDate></cac:InvoicePeriod><cac:OrderLineReference><cbc:LineID>4</cbc:LineID></cac:OrderLineReference>"
                + "<cac:DocumentReference><cbc:ID schemeID=\"AAA\">OBJ-1</cbc:ID><cbc:DocumentTypeCode>130</cbc:DocumentTypeCode></cac:DocumentReference>");
        var root = XDocument.Parse(EboParser.SerializeInvoice(EboParser.ParseInvoice(Encoding.UTF8.GetBytes(source)))).Root!;
        // Reads a cbc child of the named cac child, or of the element itself when cac is "". Any
        // missing element gives null.
        string? V(XElement e, string cac, string cbc) => (string?)(cac == "" ? e : e.Element(XName.Get(cac, Cac)))?.Element(XName.Get(cbc, Cbc));

        Assert.Equal(("PO-778", "SO-9", "PRJ-3", "CC-7", "2024-03-10"),
            (V(root, "OrderReference", "ID"), V(root, "OrderReference", "SalesOrderID"), V(root, "ProjectReference", "ID"), V(root, "", "AccountingCost"), V(root, "Delivery", "ActualDeliveryDate")));
        var line = root.Elements(XName.Get("InvoiceLine", Cac)).Last();
        Assert.Equal(("CC-8", "2024-03-01", "4", "OBJ-1", "130"),
            (V(line, "", "AccountingCost"), V(line, "InvoicePeriod", "StartDate"), V(line, "OrderLineReference", "LineID"), V(line, "DocumentReference", "ID"), V(line, "DocumentReference", "DocumentTypeCode")));
        // The schemeID attribute on the line's document reference is kept as well.
        Assert.Equal("AAA", (string?)line.Element(XName.Get("DocumentReference", Cac))?.Element(XName.Get("ID", Cbc))?.Attribute("schemeID"));
    }
}
