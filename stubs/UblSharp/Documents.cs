// Stand-in for the UblSharp library (not served by NuGet): the UBL 2.1 Invoice and
// CreditNote document roots, read and written with System.Xml.Serialization.XmlSerializer.
// Written from its callers in 003_SeldaliaEnvoice; only the members they use are here. Each
// element sits in a __Name member that XmlSerializer reads and writes and that stays null when
// the element is absent; the Name property creates an empty element or list on first access.
// Repeated elements are exposed to XmlSerializer as arrays so that an absent one stays null.
using System.Xml.Serialization;
using UblSharp.CommonAggregateComponents;
using UblSharp.UnqualifiedDataTypes;

namespace UblSharp;

/// <summary>The UBL 2.1 XML namespaces the document classes are bound to.</summary>
internal static class UblNs
{
    public const string Invoice = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
    public const string CreditNote = "urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2";
    public const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
    public const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
}

[XmlRoot("Invoice", Namespace = UblNs.Invoice)]
public class InvoiceType
{
    [XmlElement("UBLVersionID", Namespace = UblNs.Cbc)]
    public IdentifierType? __UBLVersionID { get; set; }
    [XmlIgnore] public IdentifierType UBLVersionID { get => __UBLVersionID ??= new(); set => __UBLVersionID = value; }
    [XmlElement("CustomizationID", Namespace = UblNs.Cbc)]
    public IdentifierType? __CustomizationID { get; set; }
    [XmlIgnore] public IdentifierType CustomizationID { get => __CustomizationID ??= new(); set => __CustomizationID = value; }
    [XmlElement("ID", Namespace = UblNs.Cbc)]
    public IdentifierType? __ID { get; set; }
    [XmlIgnore] public IdentifierType ID { get => __ID ??= new(); set => __ID = value; }
    [XmlElement("IssueDate", Namespace = UblNs.Cbc)]
    public DateType? __IssueDate { get; set; }
    [XmlIgnore] public DateType IssueDate { get => __IssueDate ??= new(); set => __IssueDate = value; }
    [XmlElement("DueDate", Namespace = UblNs.Cbc)]
    public DateType? __DueDate { get; set; }
    [XmlIgnore] public DateType DueDate { get => __DueDate ??= new(); set => __DueDate = value; }
    [XmlElement("InvoiceTypeCode", Namespace = UblNs.Cbc)]
    public CodeType? __InvoiceTypeCode { get; set; }
    [XmlIgnore] public CodeType InvoiceTypeCode { get => __InvoiceTypeCode ??= new(); set => __InvoiceTypeCode = value; }
    [XmlElement("Note", Namespace = UblNs.Cbc)]
    public TextType[]? __Note { get => _Note?.ToArray(); set => _Note = value?.ToList(); }
    [XmlIgnore] public List<TextType> Note { get => _Note ??= []; set => _Note = value; }
    private List<TextType>? _Note;
    [XmlElement("TaxPointDate", Namespace = UblNs.Cbc)]
    public DateType? __TaxPointDate { get; set; }
    [XmlIgnore] public DateType TaxPointDate { get => __TaxPointDate ??= new(); set => __TaxPointDate = value; }
    [XmlElement("DocumentCurrencyCode", Namespace = UblNs.Cbc)]
    public CodeType? __DocumentCurrencyCode { get; set; }
    [XmlIgnore] public CodeType DocumentCurrencyCode { get => __DocumentCurrencyCode ??= new(); set => __DocumentCurrencyCode = value; }
    [XmlElement("TaxCurrencyCode", Namespace = UblNs.Cbc)]
    public CodeType? __TaxCurrencyCode { get; set; }
    [XmlIgnore] public CodeType TaxCurrencyCode { get => __TaxCurrencyCode ??= new(); set => __TaxCurrencyCode = value; }
    [XmlElement("AccountingCost", Namespace = UblNs.Cbc)]
    public TextType? __AccountingCost { get; set; }
    [XmlIgnore] public TextType AccountingCost { get => __AccountingCost ??= new(); set => __AccountingCost = value; }
    [XmlElement("BuyerReference", Namespace = UblNs.Cbc)]
    public TextType? __BuyerReference { get; set; }
    [XmlIgnore] public TextType BuyerReference { get => __BuyerReference ??= new(); set => __BuyerReference = value; }
    [XmlElement("InvoicePeriod", Namespace = UblNs.Cac)]
    public PeriodType[]? __InvoicePeriod { get => _InvoicePeriod?.ToArray(); set => _InvoicePeriod = value?.ToList(); }
    [XmlIgnore] public List<PeriodType> InvoicePeriod { get => _InvoicePeriod ??= []; set => _InvoicePeriod = value; }
    private List<PeriodType>? _InvoicePeriod;
    [XmlElement("OrderReference", Namespace = UblNs.Cac)]
    public OrderReferenceType? __OrderReference { get; set; }
    [XmlIgnore] public OrderReferenceType OrderReference { get => __OrderReference ??= new(); set => __OrderReference = value; }
    [XmlElement("BillingReference", Namespace = UblNs.Cac)]
    public BillingReferenceType[]? __BillingReference { get => _BillingReference?.ToArray(); set => _BillingReference = value?.ToList(); }
    [XmlIgnore] public List<BillingReferenceType> BillingReference { get => _BillingReference ??= []; set => _BillingReference = value; }
    private List<BillingReferenceType>? _BillingReference;
    [XmlElement("ContractDocumentReference", Namespace = UblNs.Cac)]
    public DocumentReferenceType[]? __ContractDocumentReference { get => _ContractDocumentReference?.ToArray(); set => _ContractDocumentReference = value?.ToList(); }
    [XmlIgnore] public List<DocumentReferenceType> ContractDocumentReference { get => _ContractDocumentReference ??= []; set => _ContractDocumentReference = value; }
    private List<DocumentReferenceType>? _ContractDocumentReference;
    [XmlElement("AdditionalDocumentReference", Namespace = UblNs.Cac)]
    public DocumentReferenceType[]? __AdditionalDocumentReference { get => _AdditionalDocumentReference?.ToArray(); set => _AdditionalDocumentReference = value?.ToList(); }
    [XmlIgnore] public List<DocumentReferenceType> AdditionalDocumentReference { get => _AdditionalDocumentReference ??= []; set => _AdditionalDocumentReference = value; }
    private List<DocumentReferenceType>? _AdditionalDocumentReference;
    [XmlElement("ProjectReference", Namespace = UblNs.Cac)]
    public ProjectReferenceType[]? __ProjectReference { get => _ProjectReference?.ToArray(); set => _ProjectReference = value?.ToList(); }
    [XmlIgnore] public List<ProjectReferenceType> ProjectReference { get => _ProjectReference ??= []; set => _ProjectReference = value; }
    private List<ProjectReferenceType>? _ProjectReference;
    [XmlElement("AccountingSupplierParty", Namespace = UblNs.Cac)]
    public SupplierPartyType? __AccountingSupplierParty { get; set; }
    [XmlIgnore] public SupplierPartyType AccountingSupplierParty { get => __AccountingSupplierParty ??= new(); set => __AccountingSupplierParty = value; }
    [XmlElement("AccountingCustomerParty", Namespace = UblNs.Cac)]
    public CustomerPartyType? __AccountingCustomerParty { get; set; }
    [XmlIgnore] public CustomerPartyType AccountingCustomerParty { get => __AccountingCustomerParty ??= new(); set => __AccountingCustomerParty = value; }
    [XmlElement("Delivery", Namespace = UblNs.Cac)]
    public DeliveryType[]? __Delivery { get => _Delivery?.ToArray(); set => _Delivery = value?.ToList(); }
    [XmlIgnore] public List<DeliveryType> Delivery { get => _Delivery ??= []; set => _Delivery = value; }
    private List<DeliveryType>? _Delivery;
    [XmlElement("PaymentMeans", Namespace = UblNs.Cac)]
    public PaymentMeansType[]? __PaymentMeans { get => _PaymentMeans?.ToArray(); set => _PaymentMeans = value?.ToList(); }
    [XmlIgnore] public List<PaymentMeansType> PaymentMeans { get => _PaymentMeans ??= []; set => _PaymentMeans = value; }
    private List<PaymentMeansType>? _PaymentMeans;
    [XmlElement("PaymentTerms", Namespace = UblNs.Cac)]
    public PaymentTermsType[]? __PaymentTerms { get => _PaymentTerms?.ToArray(); set => _PaymentTerms = value?.ToList(); }
    [XmlIgnore] public List<PaymentTermsType> PaymentTerms { get => _PaymentTerms ??= []; set => _PaymentTerms = value; }
    private List<PaymentTermsType>? _PaymentTerms;
    [XmlElement("AllowanceCharge", Namespace = UblNs.Cac)]
    public AllowanceChargeType[]? __AllowanceCharge { get => _AllowanceCharge?.ToArray(); set => _AllowanceCharge = value?.ToList(); }
    [XmlIgnore] public List<AllowanceChargeType> AllowanceCharge { get => _AllowanceCharge ??= []; set => _AllowanceCharge = value; }
    private List<AllowanceChargeType>? _AllowanceCharge;
    [XmlElement("TaxTotal", Namespace = UblNs.Cac)]
    public TaxTotalType[]? __TaxTotal { get => _TaxTotal?.ToArray(); set => _TaxTotal = value?.ToList(); }
    [XmlIgnore] public List<TaxTotalType> TaxTotal { get => _TaxTotal ??= []; set => _TaxTotal = value; }
    private List<TaxTotalType>? _TaxTotal;
    [XmlElement("LegalMonetaryTotal", Namespace = UblNs.Cac)]
    public MonetaryTotalType? __LegalMonetaryTotal { get; set; }
    [XmlIgnore] public MonetaryTotalType LegalMonetaryTotal { get => __LegalMonetaryTotal ??= new(); set => __LegalMonetaryTotal = value; }
    [XmlElement("InvoiceLine", Namespace = UblNs.Cac)]
    public InvoiceLineType[]? __InvoiceLine { get => _InvoiceLine?.ToArray(); set => _InvoiceLine = value?.ToList(); }
    [XmlIgnore] public List<InvoiceLineType> InvoiceLine { get => _InvoiceLine ??= []; set => _InvoiceLine = value; }
    private List<InvoiceLineType>? _InvoiceLine;
}

[XmlRoot("CreditNote", Namespace = UblNs.CreditNote)]
public class CreditNoteType
{
    /// <summary>
    /// CreditNoteType here begins at ID and has no UBLVersionID or CustomizationID member, unlike
    /// UblSharp's CreditNoteType, which has both ahead of ID, as the UBL 2.1 CreditNote schema
    /// does. Through this stub, neither element is read from or written to a credit note.
    /// </summary>
    [XmlElement("ID", Namespace = UblNs.Cbc)]
    public IdentifierType? __ID { get; set; }
    [XmlIgnore] public IdentifierType ID { get => __ID ??= new(); set => __ID = value; }
    [XmlElement("IssueDate", Namespace = UblNs.Cbc)]
    public DateType? __IssueDate { get; set; }
    [XmlIgnore] public DateType IssueDate { get => __IssueDate ??= new(); set => __IssueDate = value; }
    [XmlElement("TaxPointDate", Namespace = UblNs.Cbc)]
    public DateType? __TaxPointDate { get; set; }
    [XmlIgnore] public DateType TaxPointDate { get => __TaxPointDate ??= new(); set => __TaxPointDate = value; }
    [XmlElement("CreditNoteTypeCode", Namespace = UblNs.Cbc)]
    public CodeType? __CreditNoteTypeCode { get; set; }
    [XmlIgnore] public CodeType CreditNoteTypeCode { get => __CreditNoteTypeCode ??= new(); set => __CreditNoteTypeCode = value; }
    [XmlElement("Note", Namespace = UblNs.Cbc)]
    public TextType[]? __Note { get => _Note?.ToArray(); set => _Note = value?.ToList(); }
    [XmlIgnore] public List<TextType> Note { get => _Note ??= []; set => _Note = value; }
    private List<TextType>? _Note;
    [XmlElement("DocumentCurrencyCode", Namespace = UblNs.Cbc)]
    public CodeType? __DocumentCurrencyCode { get; set; }
    [XmlIgnore] public CodeType DocumentCurrencyCode { get => __DocumentCurrencyCode ??= new(); set => __DocumentCurrencyCode = value; }
    [XmlElement("TaxCurrencyCode", Namespace = UblNs.Cbc)]
    public CodeType? __TaxCurrencyCode { get; set; }
    [XmlIgnore] public CodeType TaxCurrencyCode { get => __TaxCurrencyCode ??= new(); set => __TaxCurrencyCode = value; }
    [XmlElement("AccountingCost", Namespace = UblNs.Cbc)]
    public TextType? __AccountingCost { get; set; }
    [XmlIgnore] public TextType AccountingCost { get => __AccountingCost ??= new(); set => __AccountingCost = value; }
    [XmlElement("BuyerReference", Namespace = UblNs.Cbc)]
    public TextType? __BuyerReference { get; set; }
    [XmlIgnore] public TextType BuyerReference { get => __BuyerReference ??= new(); set => __BuyerReference = value; }
    [XmlElement("InvoicePeriod", Namespace = UblNs.Cac)]
    public PeriodType[]? __InvoicePeriod { get => _InvoicePeriod?.ToArray(); set => _InvoicePeriod = value?.ToList(); }
    [XmlIgnore] public List<PeriodType> InvoicePeriod { get => _InvoicePeriod ??= []; set => _InvoicePeriod = value; }
    private List<PeriodType>? _InvoicePeriod;
    [XmlElement("OrderReference", Namespace = UblNs.Cac)]
    public OrderReferenceType? __OrderReference { get; set; }
    [XmlIgnore] public OrderReferenceType OrderReference { get => __OrderReference ??= new(); set => __OrderReference = value; }
    [XmlElement("BillingReference", Namespace = UblNs.Cac)]
    public BillingReferenceType[]? __BillingReference { get => _BillingReference?.ToArray(); set => _BillingReference = value?.ToList(); }
    [XmlIgnore] public List<BillingReferenceType> BillingReference { get => _BillingReference ??= []; set => _BillingReference = value; }
    private List<BillingReferenceType>? _BillingReference;
    [XmlElement("ContractDocumentReference", Namespace = UblNs.Cac)]
    public DocumentReferenceType[]? __ContractDocumentReference { get => _ContractDocumentReference?.ToArray(); set => _ContractDocumentReference = value?.ToList(); }
    [XmlIgnore] public List<DocumentReferenceType> ContractDocumentReference { get => _ContractDocumentReference ??= []; set => _ContractDocumentReference = value; }
    private List<DocumentReferenceType>? _ContractDocumentReference;
    [XmlElement("AdditionalDocumentReference", Namespace = UblNs.Cac)]
    public DocumentReferenceType[]? __AdditionalDocumentReference { get => _AdditionalDocumentReference?.ToArray(); set => _AdditionalDocumentReference = value?.ToList(); }
    [XmlIgnore] public List<DocumentReferenceType> AdditionalDocumentReference { get => _AdditionalDocumentReference ??= []; set => _AdditionalDocumentReference = value; }
    private List<DocumentReferenceType>? _AdditionalDocumentReference;
    [XmlElement("AccountingSupplierParty", Namespace = UblNs.Cac)]
    public SupplierPartyType? __AccountingSupplierParty { get; set; }
    [XmlIgnore] public SupplierPartyType AccountingSupplierParty { get => __AccountingSupplierParty ??= new(); set => __AccountingSupplierParty = value; }
    [XmlElement("AccountingCustomerParty", Namespace = UblNs.Cac)]
    public CustomerPartyType? __AccountingCustomerParty { get; set; }
    [XmlIgnore] public CustomerPartyType AccountingCustomerParty { get => __AccountingCustomerParty ??= new(); set => __AccountingCustomerParty = value; }
    [XmlElement("Delivery", Namespace = UblNs.Cac)]
    public DeliveryType[]? __Delivery { get => _Delivery?.ToArray(); set => _Delivery = value?.ToList(); }
    [XmlIgnore] public List<DeliveryType> Delivery { get => _Delivery ??= []; set => _Delivery = value; }
    private List<DeliveryType>? _Delivery;
    [XmlElement("PaymentMeans", Namespace = UblNs.Cac)]
    public PaymentMeansType[]? __PaymentMeans { get => _PaymentMeans?.ToArray(); set => _PaymentMeans = value?.ToList(); }
    [XmlIgnore] public List<PaymentMeansType> PaymentMeans { get => _PaymentMeans ??= []; set => _PaymentMeans = value; }
    private List<PaymentMeansType>? _PaymentMeans;
    [XmlElement("PaymentTerms", Namespace = UblNs.Cac)]
    public PaymentTermsType[]? __PaymentTerms { get => _PaymentTerms?.ToArray(); set => _PaymentTerms = value?.ToList(); }
    [XmlIgnore] public List<PaymentTermsType> PaymentTerms { get => _PaymentTerms ??= []; set => _PaymentTerms = value; }
    private List<PaymentTermsType>? _PaymentTerms;
    [XmlElement("AllowanceCharge", Namespace = UblNs.Cac)]
    public AllowanceChargeType[]? __AllowanceCharge { get => _AllowanceCharge?.ToArray(); set => _AllowanceCharge = value?.ToList(); }
    [XmlIgnore] public List<AllowanceChargeType> AllowanceCharge { get => _AllowanceCharge ??= []; set => _AllowanceCharge = value; }
    private List<AllowanceChargeType>? _AllowanceCharge;
    [XmlElement("TaxTotal", Namespace = UblNs.Cac)]
    public TaxTotalType[]? __TaxTotal { get => _TaxTotal?.ToArray(); set => _TaxTotal = value?.ToList(); }
    [XmlIgnore] public List<TaxTotalType> TaxTotal { get => _TaxTotal ??= []; set => _TaxTotal = value; }
    private List<TaxTotalType>? _TaxTotal;
    [XmlElement("LegalMonetaryTotal", Namespace = UblNs.Cac)]
    public MonetaryTotalType? __LegalMonetaryTotal { get; set; }
    [XmlIgnore] public MonetaryTotalType LegalMonetaryTotal { get => __LegalMonetaryTotal ??= new(); set => __LegalMonetaryTotal = value; }
    [XmlElement("CreditNoteLine", Namespace = UblNs.Cac)]
    public CreditNoteLineType[]? __CreditNoteLine { get => _CreditNoteLine?.ToArray(); set => _CreditNoteLine = value?.ToList(); }
    [XmlIgnore] public List<CreditNoteLineType> CreditNoteLine { get => _CreditNoteLine ??= []; set => _CreditNoteLine = value; }
    private List<CreditNoteLineType>? _CreditNoteLine;
}
