/*
 * Returns true only for the five XML message types: UBL invoice, UBL credit note, CII invoice,
 * reply and notice.
 */
namespace Seldalia.InspectorApi.Data;

public static class FileTypeExtensions
{
	public static bool IsMessageDocument(this FileType fileType)
	{
		return fileType is
			FileType.UblInvoiceXml or 
			FileType.UblCreditNoteXml or 
			FileType.CiiInvoiceXml or 
			FileType.ReplyXml or
			FileType.NoticeXml;
	}
}
