// Stand-in for the UblSharp library (not served by NuGet): the UBL 2.1 common aggregate
// components (cac) used by the invoice and credit note classes, elements in UBL schema order.
// Written from its callers in 003_SeldaliaEnvoice; only the members they use are here. Each
// element sits in a __Name member that XmlSerializer reads and writes and that stays null when
// the element is absent; the Name property creates an empty element or list on first access.
// Repeated elements are exposed to XmlSerializer as arrays so that an absent one stays null.
using System.Xml.Serialization;
using UblSharp.UnqualifiedDataTypes;

namespace UblSharp.CommonAggregateComponents;

public class AllowanceChargeType
{
    [XmlElement("ChargeIndicator", Namespace = UblNs.Cbc)]
    public IndicatorType? __ChargeIndicator { get; set; }
    [XmlIgnore] public IndicatorType ChargeIndicator { get => __ChargeIndicator ??= new(); set => __ChargeIndicator = value; }
    [XmlElement("AllowanceChargeReasonCode", Namespace = UblNs.Cbc)]
    public CodeType? __AllowanceChargeReasonCode { get; set; }
    [XmlIgnore] public CodeType AllowanceChargeReasonCode { get => __AllowanceChargeReasonCode ??= new(); set => __AllowanceChargeReasonCode = value; }
    [XmlElement("AllowanceChargeReason", Namespace = UblNs.Cbc)]
    public TextType[]? __AllowanceChargeReason { get => _AllowanceChargeReason?.ToArray(); set => _AllowanceChargeReason = value?.ToList(); }
    [XmlIgnore] public List<TextType> AllowanceChargeReason { get => _AllowanceChargeReason ??= []; set => _AllowanceChargeReason = value; }
    private List<TextType>? _AllowanceChargeReason;
    [XmlElement("MultiplierFactorNumeric", Namespace = UblNs.Cbc)]
    public NumericType? __MultiplierFactorNumeric { get; set; }
    [XmlIgnore] public NumericType MultiplierFactorNumeric { get => __MultiplierFactorNumeric ??= new(); set => __MultiplierFactorNumeric = value; }
    [XmlElement("Amount", Namespace = UblNs.Cbc)]
    public AmountType? __Amount { get; set; }
    [XmlIgnore] public AmountType Amount { get => __Amount ??= new(); set => __Amount = value; }
    [XmlElement("BaseAmount", Namespace = UblNs.Cbc)]
    public AmountType? __BaseAmount { get; set; }
    [XmlIgnore] public AmountType BaseAmount { get => __BaseAmount ??= new(); set => __BaseAmount = value; }
    [XmlElement("TaxCategory", Namespace = UblNs.Cac)]
    public TaxCategoryType[]? __TaxCategory { get => _TaxCategory?.ToArray(); set => _TaxCategory = value?.ToList(); }
    [XmlIgnore] public List<TaxCategoryType> TaxCategory { get => _TaxCategory ??= []; set => _TaxCategory = value; }
    private List<TaxCategoryType>? _TaxCategory;
}

public class MonetaryTotalType
{
    [XmlElement("LineExtensionAmount", Namespace = UblNs.Cbc)]
    public AmountType? __LineExtensionAmount { get; set; }
    [XmlIgnore] public AmountType LineExtensionAmount { get => __LineExtensionAmount ??= new(); set => __LineExtensionAmount = value; }
    [XmlElement("TaxExclusiveAmount", Namespace = UblNs.Cbc)]
    public AmountType? __TaxExclusiveAmount { get; set; }
    [XmlIgnore] public AmountType TaxExclusiveAmount { get => __TaxExclusiveAmount ??= new(); set => __TaxExclusiveAmount = value; }
    [XmlElement("TaxInclusiveAmount", Namespace = UblNs.Cbc)]
    public AmountType? __TaxInclusiveAmount { get; set; }
    [XmlIgnore] public AmountType TaxInclusiveAmount { get => __TaxInclusiveAmount ??= new(); set => __TaxInclusiveAmount = value; }
    [XmlElement("AllowanceTotalAmount", Namespace = UblNs.Cbc)]
    public AmountType? __AllowanceTotalAmount { get; set; }
    [XmlIgnore] public AmountType AllowanceTotalAmount { get => __AllowanceTotalAmount ??= new(); set => __AllowanceTotalAmount = value; }
    [XmlElement("ChargeTotalAmount", Namespace = UblNs.Cbc)]
    public AmountType? __ChargeTotalAmount { get; set; }
    [XmlIgnore] public AmountType ChargeTotalAmount { get => __ChargeTotalAmount ??= new(); set => __ChargeTotalAmount = value; }
    [XmlElement("PrepaidAmount", Namespace = UblNs.Cbc)]
    public AmountType? __PrepaidAmount { get; set; }
    [XmlIgnore] public AmountType PrepaidAmount { get => __PrepaidAmount ??= new(); set => __PrepaidAmount = value; }
    [XmlElement("PayableRoundingAmount", Namespace = UblNs.Cbc)]
    public AmountType? __PayableRoundingAmount { get; set; }
    [XmlIgnore] public AmountType PayableRoundingAmount { get => __PayableRoundingAmount ??= new(); set => __PayableRoundingAmount = value; }
    [XmlElement("PayableAmount", Namespace = UblNs.Cbc)]
    public AmountType? __PayableAmount { get; set; }
    [XmlIgnore] public AmountType PayableAmount { get => __PayableAmount ??= new(); set => __PayableAmount = value; }
}

public class TaxTotalType
{
    [XmlElement("TaxAmount", Namespace = UblNs.Cbc)]
    public AmountType? __TaxAmount { get; set; }
    [XmlIgnore] public AmountType TaxAmount { get => __TaxAmount ??= new(); set => __TaxAmount = value; }
    [XmlElement("TaxSubtotal", Namespace = UblNs.Cac)]
    public TaxSubtotalType[]? __TaxSubtotal { get => _TaxSubtotal?.ToArray(); set => _TaxSubtotal = value?.ToList(); }
    [XmlIgnore] public List<TaxSubtotalType> TaxSubtotal { get => _TaxSubtotal ??= []; set => _TaxSubtotal = value; }
    private List<TaxSubtotalType>? _TaxSubtotal;
}

public class TaxSubtotalType
{
    [XmlElement("TaxableAmount", Namespace = UblNs.Cbc)]
    public AmountType? __TaxableAmount { get; set; }
    [XmlIgnore] public AmountType TaxableAmount { get => __TaxableAmount ??= new(); set => __TaxableAmount = value; }
    [XmlElement("TaxAmount", Namespace = UblNs.Cbc)]
    public AmountType? __TaxAmount { get; set; }
    [XmlIgnore] public AmountType TaxAmount { get => __TaxAmount ??= new(); set => __TaxAmount = value; }
    [XmlElement("TaxCategory", Namespace = UblNs.Cac)]
    public TaxCategoryType? __TaxCategory { get; set; }
    [XmlIgnore] public TaxCategoryType TaxCategory { get => __TaxCategory ??= new(); set => __TaxCategory = value; }
}

public class TaxCategoryType
{
    [XmlElement("ID", Namespace = UblNs.Cbc)]
    public IdentifierType? __ID { get; set; }
    [XmlIgnore] public IdentifierType ID { get => __ID ??= new(); set => __ID = value; }
    [XmlElement("Percent", Namespace = UblNs.Cbc)]
    public PercentType? __Percent { get; set; }
    [XmlIgnore] public PercentType Percent { get => __Percent ??= new(); set => __Percent = value; }
    [XmlElement("TaxExemptionReasonCode", Namespace = UblNs.Cbc)]
    public CodeType? __TaxExemptionReasonCode { get; set; }
    [XmlIgnore] public CodeType TaxExemptionReasonCode { get => __TaxExemptionReasonCode ??= new(); set => __TaxExemptionReasonCode = value; }
    [XmlElement("TaxExemptionReason", Namespace = UblNs.Cbc)]
    public TextType[]? __TaxExemptionReason { get => _TaxExemptionReason?.ToArray(); set => _TaxExemptionReason = value?.ToList(); }
    [XmlIgnore] public List<TextType> TaxExemptionReason { get => _TaxExemptionReason ??= []; set => _TaxExemptionReason = value; }
    private List<TextType>? _TaxExemptionReason;
    [XmlElement("TaxScheme", Namespace = UblNs.Cac)]
    public TaxSchemeType? __TaxScheme { get; set; }
    [XmlIgnore] public TaxSchemeType TaxScheme { get => __TaxScheme ??= new(); set => __TaxScheme = value; }
}

public class TaxSchemeType
{
    [XmlElement("ID", Namespace = UblNs.Cbc)]
    public IdentifierType? __ID { get; set; }
    [XmlIgnore] public IdentifierType ID { get => __ID ??= new(); set => __ID = value; }
}

public class SupplierPartyType
{
    [XmlElement("Party", Namespace = UblNs.Cac)]
    public PartyType? __Party { get; set; }
    [XmlIgnore] public PartyType Party { get => __Party ??= new(); set => __Party = value; }
}

public class CustomerPartyType
{
    [XmlElement("Party", Namespace = UblNs.Cac)]
    public PartyType? __Party { get; set; }
    [XmlIgnore] public PartyType Party { get => __Party ??= new(); set => __Party = value; }
}

public class PartyType
{
    [XmlElement("EndpointID", Namespace = UblNs.Cbc)]
    public IdentifierType? __EndpointID { get; set; }
    [XmlIgnore] public IdentifierType EndpointID { get => __EndpointID ??= new(); set => __EndpointID = value; }
    [XmlElement("PartyIdentification", Namespace = UblNs.Cac)]
    public PartyIdentificationType[]? __PartyIdentification { get => _PartyIdentification?.ToArray(); set => _PartyIdentification = value?.ToList(); }
    [XmlIgnore] public List<PartyIdentificationType> PartyIdentification { get => _PartyIdentification ??= []; set => _PartyIdentification = value; }
    private List<PartyIdentificationType>? _PartyIdentification;
    [XmlElement("PartyName", Namespace = UblNs.Cac)]
    public PartyNameType[]? __PartyName { get => _PartyName?.ToArray(); set => _PartyName = value?.ToList(); }
    [XmlIgnore] public List<PartyNameType> PartyName { get => _PartyName ??= []; set => _PartyName = value; }
    private List<PartyNameType>? _PartyName;
    [XmlElement("PostalAddress", Namespace = UblNs.Cac)]
    public AddressType? __PostalAddress { get; set; }
    [XmlIgnore] public AddressType PostalAddress { get => __PostalAddress ??= new(); set => __PostalAddress = value; }
    [XmlElement("PartyTaxScheme", Namespace = UblNs.Cac)]
    public PartyTaxSchemeType[]? __PartyTaxScheme { get => _PartyTaxScheme?.ToArray(); set => _PartyTaxScheme = value?.ToList(); }
    [XmlIgnore] public List<PartyTaxSchemeType> PartyTaxScheme { get => _PartyTaxScheme ??= []; set => _PartyTaxScheme = value; }
    private List<PartyTaxSchemeType>? _PartyTaxScheme;
    [XmlElement("PartyLegalEntity", Namespace = UblNs.Cac)]
    public PartyLegalEntityType[]? __PartyLegalEntity { get => _PartyLegalEntity?.ToArray(); set => _PartyLegalEntity = value?.ToList(); }
    [XmlIgnore] public List<PartyLegalEntityType> PartyLegalEntity { get => _PartyLegalEntity ??= []; set => _PartyLegalEntity = value; }
    private List<PartyLegalEntityType>? _PartyLegalEntity;
    [XmlElement("Contact", Namespace = UblNs.Cac)]
    public ContactType? __Contact { get; set; }
    [XmlIgnore] public ContactType Contact { get => __Contact ??= new(); set => __Contact = value; }
}

public class PartyIdentificationType
{
    [XmlElement("ID", Namespace = UblNs.Cbc)]
    public IdentifierType? __ID { get; set; }
    [XmlIgnore] public IdentifierType ID { get => __ID ??= new(); set => __ID = value; }
}

public class PartyNameType
{
    [XmlElement("Name", Namespace = UblNs.Cbc)]
    public NameType? __Name { get; set; }
    [XmlIgnore] public NameType Name { get => __Name ??= new(); set => __Name = value; }
}

public class PartyTaxSchemeType
{
    [XmlElement("CompanyID", Namespace = UblNs.Cbc)]
    public IdentifierType? __CompanyID { get; set; }
    [XmlIgnore] public IdentifierType CompanyID { get => __CompanyID ??= new(); set => __CompanyID = value; }
    [XmlElement("TaxScheme", Namespace = UblNs.Cac)]
    public TaxSchemeType? __TaxScheme { get; set; }
    [XmlIgnore] public TaxSchemeType TaxScheme { get => __TaxScheme ??= new(); set => __TaxScheme = value; }
}

public class PartyLegalEntityType
{
    [XmlElement("RegistrationName", Namespace = UblNs.Cbc)]
    public NameType? __RegistrationName { get; set; }
    [XmlIgnore] public NameType RegistrationName { get => __RegistrationName ??= new(); set => __RegistrationName = value; }
    [XmlElement("CompanyID", Namespace = UblNs.Cbc)]
    public IdentifierType? __CompanyID { get; set; }
    [XmlIgnore] public IdentifierType CompanyID { get => __CompanyID ??= new(); set => __CompanyID = value; }
    [XmlElement("CompanyLegalForm", Namespace = UblNs.Cbc)]
    public TextType? __CompanyLegalForm { get; set; }
    [XmlIgnore] public TextType CompanyLegalForm { get => __CompanyLegalForm ??= new(); set => __CompanyLegalForm = value; }
}

public class ContactType
{
    [XmlElement("Name", Namespace = UblNs.Cbc)]
    public NameType? __Name { get; set; }
    [XmlIgnore] public NameType Name { get => __Name ??= new(); set => __Name = value; }
    [XmlElement("Telephone", Namespace = UblNs.Cbc)]
    public TextType? __Telephone { get; set; }
    [XmlIgnore] public TextType Telephone { get => __Telephone ??= new(); set => __Telephone = value; }
    [XmlElement("ElectronicMail", Namespace = UblNs.Cbc)]
    public TextType? __ElectronicMail { get; set; }
    [XmlIgnore] public TextType ElectronicMail { get => __ElectronicMail ??= new(); set => __ElectronicMail = value; }
}

public class AddressType
{
    [XmlElement("StreetName", Namespace = UblNs.Cbc)]
    public NameType? __StreetName { get; set; }
    [XmlIgnore] public NameType StreetName { get => __StreetName ??= new(); set => __StreetName = value; }
    [XmlElement("AdditionalStreetName", Namespace = UblNs.Cbc)]
    public NameType? __AdditionalStreetName { get; set; }
    [XmlIgnore] public NameType AdditionalStreetName { get => __AdditionalStreetName ??= new(); set => __AdditionalStreetName = value; }
    [XmlElement("CityName", Namespace = UblNs.Cbc)]
    public NameType? __CityName { get; set; }
    [XmlIgnore] public NameType CityName { get => __CityName ??= new(); set => __CityName = value; }
    [XmlElement("PostalZone", Namespace = UblNs.Cbc)]
    public TextType? __PostalZone { get; set; }
    [XmlIgnore] public TextType PostalZone { get => __PostalZone ??= new(); set => __PostalZone = value; }
    [XmlElement("CountrySubentity", Namespace = UblNs.Cbc)]
    public TextType? __CountrySubentity { get; set; }
    [XmlIgnore] public TextType CountrySubentity { get => __CountrySubentity ??= new(); set => __CountrySubentity = value; }
    [XmlElement("AddressLine", Namespace = UblNs.Cac)]
    public AddressLineType[]? __AddressLine { get => _AddressLine?.ToArray(); set => _AddressLine = value?.ToList(); }
    [XmlIgnore] public List<AddressLineType> AddressLine { get => _AddressLine ??= []; set => _AddressLine = value; }
    private List<AddressLineType>? _AddressLine;
    [XmlElement("Country", Namespace = UblNs.Cac)]
    public CountryType? __Country { get; set; }
    [XmlIgnore] public CountryType Country { get => __Country ??= new(); set => __Country = value; }
}

public class AddressLineType
{
    [XmlElement("Line", Namespace = UblNs.Cbc)]
    public TextType? __Line { get; set; }
    [XmlIgnore] public TextType Line { get => __Line ??= new(); set => __Line = value; }
}

public class CountryType
{
    [XmlElement("IdentificationCode", Namespace = UblNs.Cbc)]
    public CodeType? __IdentificationCode { get; set; }
    [XmlIgnore] public CodeType IdentificationCode { get => __IdentificationCode ??= new(); set => __IdentificationCode = value; }
}

public class DeliveryType
{
    [XmlElement("ActualDeliveryDate", Namespace = UblNs.Cbc)]
    public DateType? __ActualDeliveryDate { get; set; }
    [XmlIgnore] public DateType ActualDeliveryDate { get => __ActualDeliveryDate ??= new(); set => __ActualDeliveryDate = value; }
    [XmlElement("DeliveryLocation", Namespace = UblNs.Cac)]
    public LocationType? __DeliveryLocation { get; set; }
    [XmlIgnore] public LocationType DeliveryLocation { get => __DeliveryLocation ??= new(); set => __DeliveryLocation = value; }
    [XmlElement("DeliveryParty", Namespace = UblNs.Cac)]
    public PartyType? __DeliveryParty { get; set; }
    [XmlIgnore] public PartyType DeliveryParty { get => __DeliveryParty ??= new(); set => __DeliveryParty = value; }
}

public class LocationType
{
    [XmlElement("Address", Namespace = UblNs.Cac)]
    public AddressType? __Address { get; set; }
    [XmlIgnore] public AddressType Address { get => __Address ??= new(); set => __Address = value; }
}

public class PeriodType
{
    [XmlElement("StartDate", Namespace = UblNs.Cbc)]
    public DateType? __StartDate { get; set; }
    [XmlIgnore] public DateType StartDate { get => __StartDate ??= new(); set => __StartDate = value; }
    [XmlElement("EndDate", Namespace = UblNs.Cbc)]
    public DateType? __EndDate { get; set; }
    [XmlIgnore] public DateType EndDate { get => __EndDate ??= new(); set => __EndDate = value; }
    [XmlElement("DescriptionCode", Namespace = UblNs.Cbc)]
    public CodeType[]? __DescriptionCode { get => _DescriptionCode?.ToArray(); set => _DescriptionCode = value?.ToList(); }
    [XmlIgnore] public List<CodeType> DescriptionCode { get => _DescriptionCode ??= []; set => _DescriptionCode = value; }
    private List<CodeType>? _DescriptionCode;
}

public class PaymentMeansType
{
    [XmlElement("PaymentMeansCode", Namespace = UblNs.Cbc)]
    public CodeType? __PaymentMeansCode { get; set; }
    [XmlIgnore] public CodeType PaymentMeansCode { get => __PaymentMeansCode ??= new(); set => __PaymentMeansCode = value; }
    [XmlElement("PaymentID", Namespace = UblNs.Cbc)]
    public IdentifierType[]? __PaymentID { get => _PaymentID?.ToArray(); set => _PaymentID = value?.ToList(); }
    [XmlIgnore] public List<IdentifierType> PaymentID { get => _PaymentID ??= []; set => _PaymentID = value; }
    private List<IdentifierType>? _PaymentID;
    [XmlElement("PayeeFinancialAccount", Namespace = UblNs.Cac)]
    public FinancialAccountType? __PayeeFinancialAccount { get; set; }
    [XmlIgnore] public FinancialAccountType PayeeFinancialAccount { get => __PayeeFinancialAccount ??= new(); set => __PayeeFinancialAccount = value; }
}

public class FinancialAccountType
{
    [XmlElement("ID", Namespace = UblNs.Cbc)]
    public IdentifierType? __ID { get; set; }
    [XmlIgnore] public IdentifierType ID { get => __ID ??= new(); set => __ID = value; }
    [XmlElement("Name", Namespace = UblNs.Cbc)]
    public NameType? __Name { get; set; }
    [XmlIgnore] public NameType Name { get => __Name ??= new(); set => __Name = value; }
    [XmlElement("FinancialInstitutionBranch", Namespace = UblNs.Cac)]
    public BranchType? __FinancialInstitutionBranch { get; set; }
    [XmlIgnore] public BranchType FinancialInstitutionBranch { get => __FinancialInstitutionBranch ??= new(); set => __FinancialInstitutionBranch = value; }
}

public class BranchType
{
    [XmlElement("Name", Namespace = UblNs.Cbc)]
    public NameType? __Name { get; set; }
    [XmlIgnore] public NameType Name { get => __Name ??= new(); set => __Name = value; }
}

public class PaymentTermsType
{
    [XmlElement("Note", Namespace = UblNs.Cbc)]
    public TextType[]? __Note { get => _Note?.ToArray(); set => _Note = value?.ToList(); }
    [XmlIgnore] public List<TextType> Note { get => _Note ??= []; set => _Note = value; }
    private List<TextType>? _Note;
}

public class OrderReferenceType
{
    [XmlElement("ID", Namespace = UblNs.Cbc)]
    public IdentifierType? __ID { get; set; }
    [XmlIgnore] public IdentifierType ID { get => __ID ??= new(); set => __ID = value; }
    [XmlElement("SalesOrderID", Namespace = UblNs.Cbc)]
    public IdentifierType? __SalesOrderID { get; set; }
    [XmlIgnore] public IdentifierType SalesOrderID { get => __SalesOrderID ??= new(); set => __SalesOrderID = value; }
}

public class ProjectReferenceType
{
    [XmlElement("ID", Namespace = UblNs.Cbc)]
    public IdentifierType? __ID { get; set; }
    [XmlIgnore] public IdentifierType ID { get => __ID ??= new(); set => __ID = value; }
}

public class BillingReferenceType
{
    [XmlElement("InvoiceDocumentReference", Namespace = UblNs.Cac)]
    public DocumentReferenceType? __InvoiceDocumentReference { get; set; }
    [XmlIgnore] public DocumentReferenceType InvoiceDocumentReference { get => __InvoiceDocumentReference ??= new(); set => __InvoiceDocumentReference = value; }
}

public class DocumentReferenceType
{
    [XmlElement("ID", Namespace = UblNs.Cbc)]
    public IdentifierType? __ID { get; set; }
    [XmlIgnore] public IdentifierType ID { get => __ID ??= new(); set => __ID = value; }
    [XmlElement("IssueDate", Namespace = UblNs.Cbc)]
    public DateType? __IssueDate { get; set; }
    [XmlIgnore] public DateType IssueDate { get => __IssueDate ??= new(); set => __IssueDate = value; }
    [XmlElement("DocumentTypeCode", Namespace = UblNs.Cbc)]
    public CodeType? __DocumentTypeCode { get; set; }
    [XmlIgnore] public CodeType DocumentTypeCode { get => __DocumentTypeCode ??= new(); set => __DocumentTypeCode = value; }
    [XmlElement("DocumentDescription", Namespace = UblNs.Cbc)]
    public TextType[]? __DocumentDescription { get => _DocumentDescription?.ToArray(); set => _DocumentDescription = value?.ToList(); }
    [XmlIgnore] public List<TextType> DocumentDescription { get => _DocumentDescription ??= []; set => _DocumentDescription = value; }
    private List<TextType>? _DocumentDescription;
    [XmlElement("Attachment", Namespace = UblNs.Cac)]
    public AttachmentType? __Attachment { get; set; }
    [XmlIgnore] public AttachmentType Attachment { get => __Attachment ??= new(); set => __Attachment = value; }
}

public class AttachmentType
{
    [XmlElement("EmbeddedDocumentBinaryObject", Namespace = UblNs.Cbc)]
    public BinaryObjectType? __EmbeddedDocumentBinaryObject { get; set; }
    [XmlIgnore] public BinaryObjectType EmbeddedDocumentBinaryObject { get => __EmbeddedDocumentBinaryObject ??= new(); set => __EmbeddedDocumentBinaryObject = value; }
    [XmlElement("ExternalReference", Namespace = UblNs.Cac)]
    public ExternalReferenceType? __ExternalReference { get; set; }
    [XmlIgnore] public ExternalReferenceType ExternalReference { get => __ExternalReference ??= new(); set => __ExternalReference = value; }
}

public class ExternalReferenceType
{
    [XmlElement("URI", Namespace = UblNs.Cbc)]
    public IdentifierType? __URI { get; set; }
    [XmlIgnore] public IdentifierType URI { get => __URI ??= new(); set => __URI = value; }
}

public class InvoiceLineType
{
    [XmlElement("ID", Namespace = UblNs.Cbc)]
    public IdentifierType? __ID { get; set; }
    [XmlIgnore] public IdentifierType ID { get => __ID ??= new(); set => __ID = value; }
    [XmlElement("Note", Namespace = UblNs.Cbc)]
    public TextType[]? __Note { get => _Note?.ToArray(); set => _Note = value?.ToList(); }
    [XmlIgnore] public List<TextType> Note { get => _Note ??= []; set => _Note = value; }
    private List<TextType>? _Note;
    [XmlElement("InvoicedQuantity", Namespace = UblNs.Cbc)]
    public QuantityType? __InvoicedQuantity { get; set; }
    [XmlIgnore] public QuantityType InvoicedQuantity { get => __InvoicedQuantity ??= new(); set => __InvoicedQuantity = value; }
    [XmlElement("LineExtensionAmount", Namespace = UblNs.Cbc)]
    public AmountType? __LineExtensionAmount { get; set; }
    [XmlIgnore] public AmountType LineExtensionAmount { get => __LineExtensionAmount ??= new(); set => __LineExtensionAmount = value; }
    [XmlElement("AccountingCost", Namespace = UblNs.Cbc)]
    public TextType? __AccountingCost { get; set; }
    [XmlIgnore] public TextType AccountingCost { get => __AccountingCost ??= new(); set => __AccountingCost = value; }
    [XmlElement("InvoicePeriod", Namespace = UblNs.Cac)]
    public PeriodType[]? __InvoicePeriod { get => _InvoicePeriod?.ToArray(); set => _InvoicePeriod = value?.ToList(); }
    [XmlIgnore] public List<PeriodType> InvoicePeriod { get => _InvoicePeriod ??= []; set => _InvoicePeriod = value; }
    private List<PeriodType>? _InvoicePeriod;
    [XmlElement("OrderLineReference", Namespace = UblNs.Cac)]
    public OrderLineReferenceType[]? __OrderLineReference { get => _OrderLineReference?.ToArray(); set => _OrderLineReference = value?.ToList(); }
    [XmlIgnore] public List<OrderLineReferenceType> OrderLineReference { get => _OrderLineReference ??= []; set => _OrderLineReference = value; }
    private List<OrderLineReferenceType>? _OrderLineReference;
    [XmlElement("DocumentReference", Namespace = UblNs.Cac)]
    public DocumentReferenceType[]? __DocumentReference { get => _DocumentReference?.ToArray(); set => _DocumentReference = value?.ToList(); }
    [XmlIgnore] public List<DocumentReferenceType> DocumentReference { get => _DocumentReference ??= []; set => _DocumentReference = value; }
    private List<DocumentReferenceType>? _DocumentReference;
    [XmlElement("AllowanceCharge", Namespace = UblNs.Cac)]
    public AllowanceChargeType[]? __AllowanceCharge { get => _AllowanceCharge?.ToArray(); set => _AllowanceCharge = value?.ToList(); }
    [XmlIgnore] public List<AllowanceChargeType> AllowanceCharge { get => _AllowanceCharge ??= []; set => _AllowanceCharge = value; }
    private List<AllowanceChargeType>? _AllowanceCharge;
    [XmlElement("Item", Namespace = UblNs.Cac)]
    public ItemType? __Item { get; set; }
    [XmlIgnore] public ItemType Item { get => __Item ??= new(); set => __Item = value; }
    [XmlElement("Price", Namespace = UblNs.Cac)]
    public PriceType? __Price { get; set; }
    [XmlIgnore] public PriceType Price { get => __Price ??= new(); set => __Price = value; }
}

public class CreditNoteLineType
{
    [XmlElement("ID", Namespace = UblNs.Cbc)]
    public IdentifierType? __ID { get; set; }
    [XmlIgnore] public IdentifierType ID { get => __ID ??= new(); set => __ID = value; }
    [XmlElement("CreditedQuantity", Namespace = UblNs.Cbc)]
    public QuantityType? __CreditedQuantity { get; set; }
    [XmlIgnore] public QuantityType CreditedQuantity { get => __CreditedQuantity ??= new(); set => __CreditedQuantity = value; }
    [XmlElement("LineExtensionAmount", Namespace = UblNs.Cbc)]
    public AmountType? __LineExtensionAmount { get; set; }
    [XmlIgnore] public AmountType LineExtensionAmount { get => __LineExtensionAmount ??= new(); set => __LineExtensionAmount = value; }
    [XmlElement("AllowanceCharge", Namespace = UblNs.Cac)]
    public AllowanceChargeType[]? __AllowanceCharge { get => _AllowanceCharge?.ToArray(); set => _AllowanceCharge = value?.ToList(); }
    [XmlIgnore] public List<AllowanceChargeType> AllowanceCharge { get => _AllowanceCharge ??= []; set => _AllowanceCharge = value; }
    private List<AllowanceChargeType>? _AllowanceCharge;
    [XmlElement("Item", Namespace = UblNs.Cac)]
    public ItemType? __Item { get; set; }
    [XmlIgnore] public ItemType Item { get => __Item ??= new(); set => __Item = value; }
    [XmlElement("Price", Namespace = UblNs.Cac)]
    public PriceType? __Price { get; set; }
    [XmlIgnore] public PriceType Price { get => __Price ??= new(); set => __Price = value; }
}

public class OrderLineReferenceType
{
    [XmlElement("LineID", Namespace = UblNs.Cbc)]
    public IdentifierType? __LineID { get; set; }
    [XmlIgnore] public IdentifierType LineID { get => __LineID ??= new(); set => __LineID = value; }
}

public class PriceType
{
    [XmlElement("PriceAmount", Namespace = UblNs.Cbc)]
    public AmountType? __PriceAmount { get; set; }
    [XmlIgnore] public AmountType PriceAmount { get => __PriceAmount ??= new(); set => __PriceAmount = value; }
    [XmlElement("BaseQuantity", Namespace = UblNs.Cbc)]
    public QuantityType? __BaseQuantity { get; set; }
    [XmlIgnore] public QuantityType BaseQuantity { get => __BaseQuantity ??= new(); set => __BaseQuantity = value; }
    [XmlElement("AllowanceCharge", Namespace = UblNs.Cac)]
    public AllowanceChargeType[]? __AllowanceCharge { get => _AllowanceCharge?.ToArray(); set => _AllowanceCharge = value?.ToList(); }
    [XmlIgnore] public List<AllowanceChargeType> AllowanceCharge { get => _AllowanceCharge ??= []; set => _AllowanceCharge = value; }
    private List<AllowanceChargeType>? _AllowanceCharge;
}

public class ItemType
{
    [XmlElement("Description", Namespace = UblNs.Cbc)]
    public TextType[]? __Description { get => _Description?.ToArray(); set => _Description = value?.ToList(); }
    [XmlIgnore] public List<TextType> Description { get => _Description ??= []; set => _Description = value; }
    private List<TextType>? _Description;
    [XmlElement("Name", Namespace = UblNs.Cbc)]
    public NameType? __Name { get; set; }
    [XmlIgnore] public NameType Name { get => __Name ??= new(); set => __Name = value; }
    [XmlElement("BuyersItemIdentification", Namespace = UblNs.Cac)]
    public ItemIdentificationType? __BuyersItemIdentification { get; set; }
    [XmlIgnore] public ItemIdentificationType BuyersItemIdentification { get => __BuyersItemIdentification ??= new(); set => __BuyersItemIdentification = value; }
    [XmlElement("SellersItemIdentification", Namespace = UblNs.Cac)]
    public ItemIdentificationType? __SellersItemIdentification { get; set; }
    [XmlIgnore] public ItemIdentificationType SellersItemIdentification { get => __SellersItemIdentification ??= new(); set => __SellersItemIdentification = value; }
    [XmlElement("StandardItemIdentification", Namespace = UblNs.Cac)]
    public ItemIdentificationType? __StandardItemIdentification { get; set; }
    [XmlIgnore] public ItemIdentificationType StandardItemIdentification { get => __StandardItemIdentification ??= new(); set => __StandardItemIdentification = value; }
    [XmlElement("OriginCountry", Namespace = UblNs.Cac)]
    public CountryType? __OriginCountry { get; set; }
    [XmlIgnore] public CountryType OriginCountry { get => __OriginCountry ??= new(); set => __OriginCountry = value; }
    [XmlElement("CommodityClassification", Namespace = UblNs.Cac)]
    public CommodityClassificationType[]? __CommodityClassification { get => _CommodityClassification?.ToArray(); set => _CommodityClassification = value?.ToList(); }
    [XmlIgnore] public List<CommodityClassificationType> CommodityClassification { get => _CommodityClassification ??= []; set => _CommodityClassification = value; }
    private List<CommodityClassificationType>? _CommodityClassification;
    [XmlElement("ClassifiedTaxCategory", Namespace = UblNs.Cac)]
    public TaxCategoryType[]? __ClassifiedTaxCategory { get => _ClassifiedTaxCategory?.ToArray(); set => _ClassifiedTaxCategory = value?.ToList(); }
    [XmlIgnore] public List<TaxCategoryType> ClassifiedTaxCategory { get => _ClassifiedTaxCategory ??= []; set => _ClassifiedTaxCategory = value; }
    private List<TaxCategoryType>? _ClassifiedTaxCategory;
    [XmlElement("AdditionalItemProperty", Namespace = UblNs.Cac)]
    public ItemPropertyType[]? __AdditionalItemProperty { get => _AdditionalItemProperty?.ToArray(); set => _AdditionalItemProperty = value?.ToList(); }
    [XmlIgnore] public List<ItemPropertyType> AdditionalItemProperty { get => _AdditionalItemProperty ??= []; set => _AdditionalItemProperty = value; }
    private List<ItemPropertyType>? _AdditionalItemProperty;
}

public class ItemIdentificationType
{
    [XmlElement("ID", Namespace = UblNs.Cbc)]
    public IdentifierType? __ID { get; set; }
    [XmlIgnore] public IdentifierType ID { get => __ID ??= new(); set => __ID = value; }
}

public class CommodityClassificationType
{
    [XmlElement("ItemClassificationCode", Namespace = UblNs.Cbc)]
    public CodeType? __ItemClassificationCode { get; set; }
    [XmlIgnore] public CodeType ItemClassificationCode { get => __ItemClassificationCode ??= new(); set => __ItemClassificationCode = value; }
}

public class ItemPropertyType
{
    [XmlElement("Name", Namespace = UblNs.Cbc)]
    public NameType? __Name { get; set; }
    [XmlIgnore] public NameType Name { get => __Name ??= new(); set => __Name = value; }
    [XmlElement("Value", Namespace = UblNs.Cbc)]
    public TextType? __Value { get; set; }
    [XmlIgnore] public TextType Value { get => __Value ??= new(); set => __Value = value; }
}
