/*
 * Entity for the path table, which stores a folder's display path next to its normalized form and
 * a list of extension filters.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Data;

[Table("path")]
public class DbWatchedFolder
{
    public int Id { get; set; }

    public required string DisplayPath { get; set; }

    public required string NormalizedPath { get; set; }

    public required DateTime CreatedAt { get; set; }

    public required List<string> ExtensionFilter { get; set; } = [];
}
