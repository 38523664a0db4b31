namespace Seldalia.Envoice;

/// <summary>
/// The price of an invoice line
/// </summary>
public class EboLinePrice
{
  /// <summary>
  /// BaseQuantity and AllowanceCharge are null when absent in UBL.
  /// </summary>
  public required EboCurrencyAmount PriceAmount { get; init; }
  public EboQuantity? BaseQuantity { get; set; }
  public EboAllowanceCharge? AllowanceCharge { get; set; }
}
