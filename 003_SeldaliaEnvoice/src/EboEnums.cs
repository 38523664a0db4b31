/*
 * Enums for the client party role, the document type and the period code. The EboDocumentType and
 * EboPeriodCode values equal their code-list numbers, so casting a member to int gives back the
 * code that EboConstants.Enums parsed.
 */
using Seldalia.Utilities;

namespace Seldalia.Envoice;

public enum ClientPartyType {
    Unknown = 0,
    Buyer = 1,
    Seller = 2
}

/// <summary>
/// https://unece.org/fileadmin/DAM/trade/untdid/d16b/tred/tred1001.htm
/// </summary>
[DbEnum]
public enum EboDocumentType : int {
    Unknown = 0,
    Invoice = 380,
    CreditNote = 381,
    CorrectedInvoice = 384,
    SelfBilledInvoice = 389,
    InvoiceInfoForAccounting = 751,
}

/// <summary>
/// https://unece.org/fileadmin/DAM/trade/untdid/d16b/tred/tred2005.htm
/// </summary>
public enum EboPeriodCode {
    Unknown = 0,
    DocumentIssueDate = 3,
    DeliveryDate = 35,
    PaidToDate = 432,
}
