/*
 * Builds paths under the per-user local application data folder. Logs go in a "logs" subfolder of
 * DataDir, and databases go directly in DataDir.
 */
namespace Seldalia.InspectorApi;

public static class AppFolders
{
    public const string DataDir = "in-dosar-data";

    /// <summary>
    /// Only combines the path strings and does not create the folders.
    /// </summary>
    public static string LogPath(string fileName) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
            DataDir, "logs", fileName);

    public static string DatabasePath(string fileName) =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
            DataDir, fileName);
}
