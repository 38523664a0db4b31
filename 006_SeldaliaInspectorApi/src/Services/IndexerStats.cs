/*
 * Holds small statistics types: integer ranges that merge by widening, and per-path counters for
 * XML elements.
 */
using Seldalia.Utilities;

namespace Seldalia.InspectorApi.Services;

public record MinMax(int Min, int Max)
{
	/// <summary>
	/// Widens to cover both ranges, e.g. (2,5) and (1,4) give (1,5).
	/// </summary>
	public static MinMax Combine(MinMax left, MinMax right) =>
		new MinMax(Math.Min(left.Min, right.Min), Math.Max(left.Max, right.Max));
}

public class XmlSchemaStats {
    public Dictionary<string, ElementStats> PathStats { get; set; } = [];

    public void TrackPath(string path, int count, string? value = null) {
        // A fresh ElementStats is constructed on each call, even for paths already present.
        var element = PathStats.GetOrAdd(path, new ElementStats() { Path = path });
        element.RegisterCount(count, value);
    }
}
