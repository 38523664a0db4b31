/*
 * Plain record of a commodity classification code, list id and version.
 */
namespace Seldalia.Envoice;

public class EboCommodityClassification
{
  public required string Code { get; set; }
  public required string ListId { get; set; }
  public string? ListVersion { get; set; }
}
