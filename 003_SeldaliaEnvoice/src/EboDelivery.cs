/*
 * Maps a UBL delivery to a flat model of date, address and party name, and back again. FromUbl
 * keeps only the first party name, trimmed, and ToUbl writes it as a one-entry party name list, so
 * a round trip drops any further names.
 */
using UblSharp.CommonAggregateComponents;
using Seldalia.Utilities;

namespace Seldalia.Envoice;

public class EboDelivery
{
  public DateOnly? DeliveryDate { get; set; }
  /// <summary>
  /// When Address is set, ToUbl always builds a Country element, even if CountryCode is null.
  /// </summary>
  public EboAddress? Address { get; set; }
  public string? PartyName { get; set; }
  
  /// <summary>
  /// Each part is read only when its UBL element is present. The date and address checks test the
  /// double-underscore member before the property is read.
  /// </summary>
  public static EboDelivery FromUbl(DeliveryType deliveryType) => new()
  {
    DeliveryDate = deliveryType.__ActualDeliveryDate == null ? null : DateUtils.ToDateOnly(deliveryType.ActualDeliveryDate.Value),
    Address = deliveryType.__DeliveryLocation?.__Address == null ? null :  EboAddress.FromUbl(deliveryType.DeliveryLocation.Address),
    PartyName = deliveryType.DeliveryParty?.PartyName?.FirstOrDefault()?.Name?.Value?.Trim()
  };

  /// <summary>
  /// Writes the delivery back as UBL; parts that are null stay absent.
  /// </summary>
  public static DeliveryType ToUbl(EboDelivery eboDelivery) => new()
  {
    ActualDeliveryDate = eboDelivery.DeliveryDate?.ToDateTime(),
    DeliveryLocation = eboDelivery.Address is null ? null : new()
    {
      Address = new()
      {
        StreetName = eboDelivery.Address.StreetName,
        AdditionalStreetName = eboDelivery.Address.AdditionalStreetName,
        CityName = eboDelivery.Address.CityName,
        PostalZone = eboDelivery.Address.PostalZone,
        CountrySubentity = eboDelivery.Address.CountrySubentity,
        Country = new() { IdentificationCode = eboDelivery.Address.CountryCode }
      }
    },
    DeliveryParty = eboDelivery.PartyName is null ? null : new() { PartyName = [new() { Name = eboDelivery.PartyName }] }
  };
}
