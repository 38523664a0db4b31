/*
 * Builds the product part of an invoice line from a UBL item, trimming the text fields it copies.
 * Name falls back to an empty string when absent. Only classifications that carry a code are kept,
 * and only properties whose name and value are both non-blank.
 */
using UblSharp.CommonAggregateComponents;

namespace Seldalia.Envoice;

public class EboLineProduct
{
  public required string Name { get; init; }
  public string? Description { get; init; }
  public string? SellerId { get; set; }
  public string? BuyerId { get; set; }
  /// <summary>
  /// Set only when the UBL standard item identification has a non-null id value.
  /// </summary>
  public EboIdWithScheme? StandardId { get; set; }
  public string? OriginCountryCode { get; set; }
  /// <summary>
  /// Code, list id and version are copied untrimmed from the UBL classification code.
  /// </summary>
  public List<EboCommodityClassification> CommodityClassifications { get; set; } = new();
  /// <summary>
  /// FromUbl reads this with Single, so an item with no classified tax category, or with more than
  /// one, throws InvalidOperationException.
  /// </summary>
  public required EboTaxCategory TaxCategory { get; init; }

  public List<EboItemProperty> ExtraProperties { get; set; } = new();

  public static EboLineProduct FromUbl(ItemType item) => new()
  {
    Description = item.Description?.FirstOrDefault()?.Value?.Trim(),
    Name = item.Name.Value?.Trim() ?? "",
    BuyerId = item.BuyersItemIdentification.ID?.Value?.Trim(),
    SellerId = item.SellersItemIdentification.ID?.Value?.Trim(),
    StandardId = item.__StandardItemIdentification?.ID?.Value == null ? null : EboIdWithScheme.FromUbl(item.StandardItemIdentification.ID),
    OriginCountryCode = item.OriginCountry?.IdentificationCode?.Value?.Trim(),
    CommodityClassifications = item.CommodityClassification
      .Where(r => r.__ItemClassificationCode != null)
      .Select(r => r.ItemClassificationCode)
      .Select(r => new EboCommodityClassification()
      {
        Code = r.Value, ListId = r.listID, ListVersion = r.listVersionID
      })
      .ToList(),
    TaxCategory = EboTaxCategory.FromUbl(item.ClassifiedTaxCategory.Single()),
    ExtraProperties = item.AdditionalItemProperty
      .Where(r => !string.IsNullOrWhiteSpace(r.Name) && !string.IsNullOrWhiteSpace(r.Value))
      .Select(r => new EboItemProperty
      {
        Name = r.Name.Value.Trim(), Value = r.Value.Value.Trim()
      })
      .ToList()
  };
}
