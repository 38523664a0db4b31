using Seldalia.InspectorApi.Data;

namespace Seldalia.InspectorApi.Services;

/// <summary>
/// The rows one imported file (or one analysed batch) hands to the <see cref="BufferedEntityInserter"/>.
/// </summary>
public class BufferedEntitySet
{
    public DbStagingFile? StagingFile { get; set; }
    public DbStagingFileError? StagingError { get; set; }
    public DbRegistryFileContent? FileContent { get; set; }
    public List<DbRegistryPartyVariant> RegistryParties { get; set; } = [];
    public DbStagingInvoice? StagingInvoice { get; set; }
    public DbStagingReply? StagingReply { get; set; }
    public DbStagingNotice? StagingNotice { get; set; }
    public DbStagingSignature? StagingSignature { get; set; }
    public DbRegistryDiscoveredCert? DiscoveredCert { get; set; }
    public List<DbSchemaPathStats> PathStats { get; set; } = [];
    public List<DbSchemaPathValues> PathValues { get; set; } = [];

    /// <summary>
    /// Parties come before the messages that name them.
    /// </summary>
    public IEnumerable<object> Entities()
    {
        object?[] single = [StagingFile, StagingError, FileContent];
        object?[] messages = [StagingInvoice, StagingReply, StagingNotice, StagingSignature, DiscoveredCert];
        return single.Concat(RegistryParties).Concat(messages).Concat(PathStats).Concat(PathValues).OfType<object>();
    }
}
