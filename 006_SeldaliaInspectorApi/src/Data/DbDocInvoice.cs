/*
 * Defines the stored invoice message and its model configuration. The invoice extends DbSpvMessage
 * with header dates, document type, currency, line and money totals, seller and buyer links, and
 * embedded attachments. SpvDocInvoiceSpec first applies the shared length limits and the
 * JSON-owned attachment list from InvoiceTemplateExtensions. It then ties Seller and Buyer to
 * party variants through the two hash columns.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Seldalia.Envoice;
using Seldalia.InspectorApi.Services;
using Seldalia.Utilities.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Seldalia.InspectorApi.Data;

public class DbSpvDocInvoice: DbSpvMessage, IInvoiceBaseTemplate, IInvoiceLinksTemplate
{
	public string? DocumentId { get; set; }
	public DateOnly IssueDate { get; set; }
	public DateOnly? DueDate { get; set; }
	public DateOnly? VatSheetSelectionDate { get; set; }
	public EboDocumentType DocumentType { get; set; }
	public string? DocumentCurrencyCode { get; set; }

	/// <summary>
	/// Foreign key to the seller's DbRegistryPartyVariant as set in SpvDocInvoiceSpec; Seller is
	/// the navigation loaded through it.
	/// </summary>
	public required string SellerHash { get; set; }
	public DbRegistryPartyVariant? Seller { get; set; }


	public required string BuyerHash { get; set; }
	public DbRegistryPartyVariant? Buyer { get; set; }

	public int LineCount { get; set; }
	public double LineTotal { get; set; }
	public double TaxTotal { get; set; }
	public double DocumentTotal { get; set; }
	public double PayableAmount { get; set; }
	public double PrepaidAmount { get; set; }

	/// <summary>
	/// Kept as a JSON column inside this row by AddInvoiceLinkSpec, not as a child table.
	/// </summary>
	public required List<InvoiceEmbeddedFile> EmbeddedFiles { get; set; }
	public int EmbeddedFilesCount { get; set; }
	public int ReplyCount { get; set; }
}

public class SpvDocInvoiceSpec : IEntitySpec<DbSpvDocInvoice>
{
	public void Build(EntityTypeBuilder<DbSpvDocInvoice> entity)
	{
		entity.AddInvoiceBaseSpec();
		entity.AddInvoiceLinkSpec();

		entity.HasOne(x => x.Seller)
			.WithMany(x => x.SellerInvoices)
			.HasForeignKey(x => x.SellerHash);
		entity.HasOne(x => x.Buyer)
			.WithMany(x => x.BuyerInvoices)
			.HasForeignKey(x => x.BuyerHash);
	}
}
