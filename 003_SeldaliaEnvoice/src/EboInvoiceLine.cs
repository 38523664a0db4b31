/*
 * Converts UBL invoice lines and credit note lines into one shared line model, and converts that
 * model back into a UBL invoice line. Where UBL allows repeats, the invoice reader keeps a single
 * entry for each: the first note, the first period, the first order line id, the first document
 * reference with a non-blank id, and the first price allowance charge. The credit note reader
 * fills only the id, quantity, amount, allowance charges, product and price, and leaves the other
 * fields null.
 */
using UblSharp.CommonAggregateComponents;
using Seldalia.Utilities;

namespace Seldalia.Envoice;

public class EboInvoiceLine
{
  public required string Id { get; init; }
  public string? Note { get; set; }
  public required EboQuantity InvoicedQuantity { get; set; }
  public required EboCurrencyAmount LineAmount { get; init; }
  public required EboLineProduct Product { get; init; }
  public required EboLinePrice Price { get; init; }
  public string? AccountingReference { get; set; }
  public EboInvoicePeriod? InvoicePeriod { get; set; }
  public EboDocumentReference? ObjectReference { get; set; }
  public string? OrderLineReference { get; set; }
  /// <summary>
  /// Line-level allowances and charges, kept apart from the single allowance charge that can sit on
  /// the price.
  /// </summary>
  public List<EboAllowanceCharge> AllowanceCharges { get; init; } = new();
  
  /// <summary>
  /// Notes are trimmed, so a whitespace-only note is stored as an empty string here, and
  /// ToInvoiceUbl then leaves it out.
  /// </summary>
  public static EboInvoiceLine FromUbl(InvoiceLineType ublLine) => new()
  {
    Id = ublLine.ID.Value.Trim(),
    Note = ublLine.Note?.FirstOrDefault()?.Value?.Trim(),
    InvoicedQuantity = EboQuantity.FromUbl(ublLine.InvoicedQuantity),
    LineAmount = EboCurrencyAmount.FromUbl(ublLine.LineExtensionAmount),
    AllowanceCharges = ublLine.AllowanceCharge.Select(x => EboAllowanceCharge.FromUbl(x)).ToList(),
    Product = EboLineProduct.FromUbl(ublLine.Item),
    AccountingReference = ublLine.AccountingCost?.Value?.Trim(),
    InvoicePeriod = ublLine.InvoicePeriod.Select(x => EboInvoicePeriod.FromUbl(x)).FirstOrDefault(),
    OrderLineReference = ublLine.OrderLineReference.Select(r => r.LineID.Value?.Trim()).WhereNotNull().FirstOrDefault(),
    ObjectReference = ublLine.DocumentReference.Where(r => !string.IsNullOrWhiteSpace(r.ID?.Value)).Select(r => EboDocumentReference.FromUbl(r)).FirstOrDefault(),
    Price = new EboLinePrice()
    {
      BaseQuantity = ublLine.Price.__BaseQuantity == null ? null : EboQuantity.FromUbl(ublLine.Price.BaseQuantity),
      PriceAmount = EboCurrencyAmount.FromUbl(ublLine.Price.PriceAmount),
      AllowanceCharge = ublLine.Price.AllowanceCharge is null || ublLine.Price.AllowanceCharge.Count == 0 ? null : EboAllowanceCharge.FromUbl(ublLine.Price.AllowanceCharge.First())
    }
  };
  
  /// <summary>
  /// Empty optional parts become null rather than empty lists, and each single-valued field becomes
  /// a one-element list. A line read by FromUbl and written back therefore keeps at most one note,
  /// period, order line reference and document reference. Of the product, only name, description
  /// and tax category are written; ids, classifications, origin country and extra properties are
  /// not carried over.
  /// </summary>
  public static InvoiceLineType ToInvoiceUbl(EboInvoiceLine eboLine) => new()
  {
    ID = new() {Value = eboLine.Id},
    Note = string.IsNullOrWhiteSpace(eboLine.Note) ? null : [new() {Value = eboLine.Note!}],
    InvoicedQuantity = new() { Value = eboLine.InvoicedQuantity.Value, unitCode = eboLine.InvoicedQuantity.Code },
    LineExtensionAmount = EboCurrencyAmount.ToUbl(eboLine.LineAmount),
    AccountingCost = eboLine.AccountingReference,
    InvoicePeriod = eboLine.InvoicePeriod is null ? null : [EboInvoicePeriod.ToUbl(eboLine.InvoicePeriod)],
    OrderLineReference = eboLine.OrderLineReference is null ? null : [new() { LineID = eboLine.OrderLineReference }],
    DocumentReference = eboLine.ObjectReference is null ? null : [new()
    {
      // The reference id keeps its scheme, so both parts of the EboIdWithScheme reach the UBL
      // identifier.
      ID = new() { Value = eboLine.ObjectReference.Id.Id, schemeID = eboLine.ObjectReference.Id.Scheme },
      DocumentTypeCode = eboLine.ObjectReference.TypeCode,
      DocumentDescription = eboLine.ObjectReference.Description is null ? null : [new() { Value = eboLine.ObjectReference.Description }]
    }],
    AllowanceCharge = eboLine.AllowanceCharges.Select(r => EboAllowanceCharge.ToUbl(r)).ToList(),
    Item = new()
    {
      Name = eboLine.Product.Name,
      Description = string.IsNullOrWhiteSpace(eboLine.Product.Description) ? null : [new() { Value = eboLine.Product.Description! }],
      ClassifiedTaxCategory = [EboTaxCategory.ToUbl(eboLine.Product.TaxCategory)]
    },
    Price = new()
    {
      BaseQuantity = eboLine.Price.BaseQuantity is not null ? new()
      {
        Value = eboLine.Price.BaseQuantity.Value,
        unitCode = eboLine.Price.BaseQuantity.Code
      } : null,
      PriceAmount = EboCurrencyAmount.ToUbl(eboLine.Price.PriceAmount),
      AllowanceCharge = eboLine.Price.AllowanceCharge is null ? null : [EboAllowanceCharge.ToUbl(eboLine.Price.AllowanceCharge)]
    }
  };

  /// <summary>
  /// The credited quantity is stored in InvoicedQuantity, so callers see one quantity field
  /// whichever document type the line came from.
  /// </summary>
  public static EboInvoiceLine FromUbl(CreditNoteLineType ublLine) => new()
  {
    Id = ublLine.ID.Value.Trim(),
    InvoicedQuantity = EboQuantity.FromUbl(ublLine.CreditedQuantity),
    LineAmount = EboCurrencyAmount.FromUbl(ublLine.LineExtensionAmount),
    AllowanceCharges = ublLine.AllowanceCharge.Select(x => EboAllowanceCharge.FromUbl(x)).ToList(),
    Product = EboLineProduct.FromUbl(ublLine.Item),
    Price = new()
    {
      BaseQuantity = ublLine.Price.__BaseQuantity == null ? null : EboQuantity.FromUbl(ublLine.Price.BaseQuantity),
      PriceAmount = EboCurrencyAmount.FromUbl(ublLine.Price.PriceAmount),
      AllowanceCharge = ublLine.Price.AllowanceCharge is null || ublLine.Price.AllowanceCharge.Count == 0 ? null : EboAllowanceCharge.FromUbl(ublLine.Price.AllowanceCharge.First())
    }
  };
}
