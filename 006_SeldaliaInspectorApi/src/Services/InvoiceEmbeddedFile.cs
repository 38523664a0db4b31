/*
 * Maps an embedded file's key, name, MIME type and size into an API-facing record. Only metadata
 * is copied, so no file content travels with it.
 */
using Seldalia.Envoice;

namespace Seldalia.InspectorApi.Services;

public class InvoiceEmbeddedFile
{
  public required string Key { get; set; }
  public required string FileName { get; set; }
  public required string MimeType { get; set; }
  /// <summary>
  /// Size is the only member not marked required and defaults to zero.
  /// </summary>
  public int Size { get; set; }

  public static InvoiceEmbeddedFile FromEbo(EboEmbeddedFile embeddedFile)
  {
    return new InvoiceEmbeddedFile
    {
      Key = embeddedFile.Key,
      FileName = embeddedFile.FileName,
      MimeType = embeddedFile.MimeType,
      Size = embeddedFile.Size
    };
  }
}
