namespace Seldalia.Utilities;

/// <summary>
/// Describes the type of bank text
/// </summary>
public enum BankTextType
{
    /// <summary>
    /// Member order fixes the underlying integer values, so add new kinds at the end.
    /// </summary>
    Generic,
    CompanyName,
    Invoice,
}
