/*
 * Holds a decimal quantity with its unit code; FromUbl copies both from UBL unchanged.
 */
using UblSharp.UnqualifiedDataTypes;

namespace Seldalia.Envoice;

public class EboQuantity
{
  public required decimal Value { get; set; }
  public required string Code { get; set; }
  
  public static EboQuantity FromUbl(QuantityType qty) => new()
  {
    Code = qty.unitCode,
    Value = qty.Value
  };
}
