/*
 * Pairs an identifier with its scheme; FromUbl trims the id and copies the scheme unchanged.
 */
using UblSharp.UnqualifiedDataTypes;

namespace Seldalia.Envoice;

public class EboIdWithScheme
{
  public required string Id { get; set; }
  public string? Scheme { get; set; }
  
  public static EboIdWithScheme FromUbl(IdentifierType id) => new()
  {
    Id = id.Value.Trim(),
    Scheme = id.schemeID
  };
}
