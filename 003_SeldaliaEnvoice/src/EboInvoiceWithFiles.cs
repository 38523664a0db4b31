/*
 * Pairs a parsed invoice with its embedded files, and Deconstruct lets callers unpack both with
 * tuple syntax.
 */
using System.Collections.Generic;

namespace Seldalia.Envoice;

public class EboInvoiceWithFiles
{
    public required EboInvoice Invoice { get; set; }
    public required List<EboEmbeddedFile> EmbeddedFiles { get; set; }

    public void Deconstruct(out EboInvoice invoice, out List<EboEmbeddedFile> files)
    {
        invoice = Invoice;
        files = EmbeddedFiles;
    }
}
