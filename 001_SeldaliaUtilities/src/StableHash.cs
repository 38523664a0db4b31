/*
 * Builds a repeatable fingerprint from an ordered series of values: each Add appends a string form
 * of its value, and GetHashString returns the MD5 of the pipe-joined list as dash-separated hex.
 */
namespace Seldalia.Utilities;

public class StableHash
{
    private List<string?> Entries { get; } = new();

    public void Add(int? item)
    {
        Entries.Add(item?.ToString());
    }

    public void Add(double? item)
    {
        Entries.Add(item?.ToString());
    }

    public void Add(decimal? item)
    {
        Entries.Add(item?.ToString());
    }

    public void Add<T>(T item) where T : Enum
    {
        Entries.Add(item.ToString());
    }
    
    public void Add<T>(T? item) where T : struct
    {
        Entries.Add(item?.ToString());
    }

    public void Add(bool? item)
    {
        Entries.Add(item?.ToString());
    }

    public void Add(string? item)
    {
        Entries.Add(item);
    }

    public void Add(DateTime? item)
    {
        Entries.Add(item?.Ticks.ToString());
    }

    public string GetHashString()
    {
        // Null entries join as empty text, so Add(null) and Add("") hash alike, and numbers are
        // formatted with the current culture.
        string input = string.Join("|", Entries);
        return BitConverter.ToString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input)));
    }
}
