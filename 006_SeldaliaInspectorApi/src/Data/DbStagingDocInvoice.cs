/*
 * Holds a staged invoice with the same header, dates and totals as DbSpvDocInvoice but without
 * party navigations or a reply count. Seller and buyer are kept only as hash strings, and embedded
 * files as raw JSON text in EmbeddedFilesJson rather than an owned list. For that reason
 * StagingInvoiceSpec applies only the base length limits.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Seldalia.Envoice;
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Seldalia.InspectorApi.Data;

public class DbStagingInvoice: DbStagingMessage, IInvoiceBaseTemplate
{
	public string? DocumentId { get; set; }
	public DateOnly IssueDate { get; set; }
	public DateOnly? DueDate { get; set; }
	public DateOnly? VatSheetSelectionDate { get; set; }
	public EboDocumentType DocumentType { get; set; }
	public string? DocumentCurrencyCode { get; set; }
	public int LineCount { get; set; }
	public double LineTotal { get; set; }
	public double TaxTotal { get; set; }
	public double DocumentTotal { get; set; }
	public double PayableAmount { get; set; }
	public double PrepaidAmount { get; set; }

	public required string SellerHash { get; set; }
	public required string BuyerHash { get; set; }

	public required string EmbeddedFilesJson { get; set; }
	public int EmbeddedFilesCount { get; set; }
}

public class StagingInvoiceSpec : IEntitySpec<DbStagingInvoice>
{
	public void Build(EntityTypeBuilder<DbStagingInvoice> entity)
	{
		entity.AddInvoiceBaseSpec();
	}
}
