using System.Xml.Linq;

namespace Seldalia.InspectorApi.Services
{
  public static class XmlAnalyzer
  {
    public static readonly HashSet<string> AllowedAttributes = new HashSet<string>
    {
      "schemeID",        // UBL/UN/ECE 1001 Code List
      "mimeCode",        // MIME Media Types
      "filename",        // For embedded documents (e.g., attachments)
      "name",            // For basic text names
      "currencyID",      // ISO 4217 Currency Codes
      "unitCode",        // UN/ECE Rec 20 Unit of Measure
      "listID",          // ID of a code list
      "listVersionID"    // Version of a code list
    };

    public static XmlSchemaStats Analyze(byte[] xmlData) {
      XDocument xdoc = XDocument.Load(new MemoryStream(xmlData));
      XmlSchemaStats stats = new XmlSchemaStats();
      if (xdoc.Root == null) return stats;
      
      // The root is tracked separately with a count of 1, because ProcessElement only tracks the
      // child groups it finds.
      var startingPath = xdoc.Root.Name.LocalName;
      // Track count for root path
      stats.TrackPath(startingPath, 1); 
      ProcessElement(xdoc.Root, "", stats);

      return stats;
    }

    static void ProcessElement(XElement element, string parentPath, XmlSchemaStats stats)
    {
      var currentPath = parentPath == "" ? element.Name.LocalName : parentPath + "." + element.Name.LocalName;
      // Process the Value if no child elements exist and only store if no empty values
      var text = element.HasElements ? null : element.Value.Trim();
      if (!string.IsNullOrEmpty(text)) stats.TrackPath(currentPath, 1, text);

      // Track remaining child paths with 0 count at exit; deeper paths are left to the child that holds them
      var remainingKeys = stats.PathStats.Keys.ToList().Where(r => r != currentPath && r.StartsWith(currentPath + ".") && !r[(currentPath.Length + 1)..].Contains('.')).ToList();

      // Clean out NS prefixes from attribute names and process them
      var allowedAttribs = new HashSet<string>();
      foreach (var record in element.Attributes())
      {
        // Attributes are matched by local name, so a namespace prefix does not stop an allowed
        // attribute from being recorded.
        if (!AllowedAttributes.Contains(record.Name.LocalName)) continue;
        var path = $"{currentPath}.@{record.Name.LocalName}";
        allowedAttribs.Add(path);
        stats.TrackPath(path, 1, record.Value);
      }

      // Process child elements recursively separating resulting paths into groups
      var childGrp = element.Elements().GroupBy(x => x.Name.LocalName).ToDictionary(g => g.Key, g => g.ToList());
      foreach (var (key, value) in childGrp)
      {
        var targetPath = $"{currentPath}.{key}";
        // The group count is the number of same-named siblings. For example, three Line elements
        // register a count of 3 for that path.
        stats.TrackPath(targetPath, value.Count);
        // Track the current key to avoid clobbers
        allowedAttribs.Add(targetPath);

        foreach (var child in value)
        {
          // The current path is passed as the child's parent path, and the child appends its own
          // name to it.
          ProcessElement(child, currentPath, stats);
        }
      }
      // Track the outliers
      foreach (var key in remainingKeys)
      {
        // No track data exists for this key
        if (!allowedAttribs.Contains(key)) stats.TrackPath(key, 0);
      }
    }
  }
  public class ElementStats
  {
    public required string Path { get; set; }
    public MinMax? CountRange { get; set; }
    public int DistinctValues { get; set; }
    public void RegisterCount(int count, string? value) {
      // The range keeps the smallest and largest count seen. For example, counts 2, then 0, then 5
      // give (0,5).
      CountRange = CountRange == null ? new MinMax(count, count) : new MinMax(Math.Min(CountRange.Min, count), Math.Max(CountRange.Max, count));
      if (value != null) {
        this.Values.Add(value);
        // DistinctValues always equals the size of the Values set, because duplicate values are
        // not added twice.
        this.DistinctValues = this.Values.Count;
      }
    }
    public HashSet<string> Values { get; set; } = new HashSet<string>();
  }
}
