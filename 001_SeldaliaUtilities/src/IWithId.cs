namespace Seldalia.Utilities;

/// <summary>
/// Signifies that the object has an Id property of a Guid type
/// </summary>
public interface IWithId
{
    /// <summary>
    /// Has a setter, so callers can assign the identifier after the object is built.
    /// </summary>
    Guid Id { get; set; }
}
