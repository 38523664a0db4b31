/*
 * Merges per-file XmlSchemaStats into one tree of AggregatedPathStats keyed by dotted path. Paths
 * become children of the path before their last dot, and paths without a dot become roots.
 * Incidence counts the files that contain a path, and the occurrence range is widened file by
 * file. A final recursive pass sets each child's parent incidence and unique-value count, then
 * orders the children by incidence, highest first.
 */
namespace Seldalia.InspectorApi.Services
{
  public class XmlSchemaAggregator
  {
    public static AggregatedSchemaStats Aggregate(List<XmlSchemaStats> schemaStats,
      Dictionary<string, int> uniqueValueDict)
    {
      var tally = new AggregatedSchemaStats
      {
        TotalFiles = schemaStats.Count
      };
      var stats = new Dictionary<string, AggregatedPathStats>();
      // Combine path stats from all datasets
      foreach (var schema in schemaStats)
      {
        // Shortest first, so "Invoice" is handled before "Invoice.Line" and its entry exists when
        // the child looks up stats[parent].
        var keys = schema.PathStats.Keys.OrderBy(r => r.Length).ToList();
        foreach (var path in keys)
        {
          var stat = schema.PathStats[path];
          var entry = stats.GetValueOrDefault(path);
          if (entry == null)
          {
            entry = new AggregatedPathStats
            {
              Path = path,
              OccurrenceRange = stat.CountRange ?? new MinMax(1, 1),
              Incidence = 0
            };
            stats.Add(path, entry);
            // Find parent path and add it there
            int i = path.LastIndexOf(".", StringComparison.OrdinalIgnoreCase);
            // This is the root element
            if (i == -1) tally.Roots.Add(entry);
            else
            {
              var parent = path[..i];
              stats[parent].Children.Add(entry);
            }
          }
          // This counts files, not occurrences: a path seen in 3 of 4 files ends with Incidence 3.
          entry.Incidence += 1;
          if (stat.CountRange != null) entry.OccurrenceRange = MinMax.Combine(entry.OccurrenceRange, stat.CountRange);
        }
      }
      // Sort it 
      void SortChildren(AggregatedPathStats parent)
      {
        foreach (var kid in parent.Children)
        {
          // This runs after every file is merged, so the parent's incidence is final.
          kid.ParentIncidence = parent.Incidence;
          // Paths missing from the dictionary get 0, and roots are never looked up.
          kid.UniqueValues = uniqueValueDict.GetValueOrDefault(kid.Path, 0);
          SortChildren(kid);
        }
        // Sorting children for rendering purposes
        parent.Children = parent.Children.OrderByDescending(r => r.Incidence).ToList();
      }
      foreach (var root in tally.Roots)
      {
        // Roots have no parent entry, so their parent incidence is set to the total number of
        // files.
        root.ParentIncidence = tally.TotalFiles;
        SortChildren(root);
      }
      return tally;
    }
  }
  public class AggregatedSchemaStats
  {
    public int TotalFiles { get; set; }
    public List<AggregatedPathStats> Roots { get; set; } = [];
  }
  public class AggregatedPathStats
  {
    public required string Path { get; set; }
    public required MinMax OccurrenceRange { get; set; }
    public int Incidence { get; set; }
    public int? ParentIncidence { get; set; }
    public int UniqueValues { get; set; }
    public List<AggregatedPathStats> Children { get; set; } = [];
  }
}
