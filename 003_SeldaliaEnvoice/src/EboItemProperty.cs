namespace Seldalia.Envoice;

/// <summary>
/// Additional, non-standard properties of an item
/// </summary>
public class EboItemProperty
{
  /// <summary>
  /// Name and value are stored trimmed and never blank when read from UBL.
  /// </summary>
  public required string Name { get; set; }
  public required string Value { get; set; }
}
