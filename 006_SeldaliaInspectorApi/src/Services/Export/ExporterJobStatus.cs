/*
 * Status values for an export job, numbered implicitly from zero upward.
 */
namespace Seldalia.InspectorApi.Services.Export;

public enum ExporterJobStatus
{
    Queued,
    Running,
    Faulted,
    Complete,
    Canceled
}
