/*
 * Enums for API flags, file and message formats, invoice line sources and party key types. Four of
 * the five carry the DbEnum attribute and explicit values, and PartyKeyType lists the kinds of key
 * that InvoiceParty.MakeKey returns.
 */
using Seldalia.Utilities;

namespace Seldalia.Envoice;

[DbEnum]
public enum EnvoiceApiFlag {
    External = 1,
    SelfBilling = 2,
    Foreclosure = 3
}

[DbEnum]
public enum EnvoiceFileFormat {
    Unknown = 0,
    UblInvoice = 1,
    UblCreditNote = 2,
    CiiInvoice = 3,
    Reply = 4,
    Notice = 5,
    Signature = 6
}

[DbEnum]
public enum EnvoiceMessageFormat {
    Unknown = 0,
    UblInvoice = 1,
    UblCreditNote = 2,
    CiiInvoice = 3,
    DocumentReply = 4,
    FaultedDocumentInfo = 5
}

public enum InvoiceLineSource {
    Line,
    LineExtension,
    InvoiceExtension
}

[DbEnum]
public enum PartyKeyType {
    Unknown = 0,
    FiscalId = 1,
    Cnp = 2,
    NullCnp = 3,
    External = 4,
    Nif = 5,
}
