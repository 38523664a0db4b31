namespace Seldalia.InspectorApi.Services;

/// <summary>
/// Thrown by the <see cref="BufferedEntityInserter"/> once one of its batches failed to write.
/// </summary>
public class DatabaseWriteFailedException(Exception inner) : Exception("Database write failed", inner);
