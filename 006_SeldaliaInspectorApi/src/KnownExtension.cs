/*
 * File extensions including their leading dot.
 */
namespace Seldalia.InspectorApi;

public static class KnownExtension
{
    public const string Xml = ".xml";
    public const string Zip = ".zip";
}
