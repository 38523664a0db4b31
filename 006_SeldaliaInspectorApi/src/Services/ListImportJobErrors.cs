/*
 * Loads every file error recorded for one import job without change tracking. Each error becomes a
 * summary that carries the bare file name and the path list decoded from its stored JSON.
 */
using Microsoft.EntityFrameworkCore;

namespace Seldalia.InspectorApi.Services;

[Service]
public class ListImportJobErrors
{
    private readonly Data.InspectorDbContext db;

    public ListImportJobErrors(Data.InspectorDbContext db)
    {
        this.db = db;
    }

    public async Task<List<ImportErrorSummary>> List(long importJobId)
    {
        List<Data.DbImportJobFileError> errors = await db.ImportJobFileErrors
            .Where(x => x.ImportJobId == importJobId)
            .AsNoTracking()
            .ToListAsync();

        List<ImportErrorSummary> result = new();
        foreach (Data.DbImportJobFileError x in errors)
        {
            ImportErrorSummary summary = new()
            {
                FileName = Path.GetFileName(x.Path),
                Id = x.Id,
                ErrorType = x.ErrorType,
                PathList = System.Text.Json.JsonSerializer.Deserialize<List<string>>(x.PathListJson)
            };

            result.Add(summary);
        }

        return result;
    }
}

public class ImportErrorSummary
{
    public long Id { get; set; }

    public Data.FileErrorType ErrorType { get; set; }

    public required string FileName { get; set; }

    public List<string> PathList { get; set; } = new();
}
