/*
 * Holds model settings shared by invoice entities. AddInvoiceBaseSpec limits DocumentId to 250
 * characters and DocumentCurrencyCode to 10. AddInvoiceLinkSpec stores EmbeddedFiles as a single
 * JSON column owned by the invoice row rather than as a child table.
 */
using Seldalia.InspectorApi.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Seldalia.InspectorApi.Data;

public static class InvoiceTemplateExtensions
{
	public static void AddInvoiceBaseSpec<TInv>(this EntityTypeBuilder<TInv> entity)
		where TInv : class, IInvoiceBaseTemplate
	{
		entity.Property(x => x.DocumentId).HasMaxLength(250);
		entity.Property(x => x.DocumentCurrencyCode).HasMaxLength(10);
	}

	public static void AddInvoiceLinkSpec<TInv>(this EntityTypeBuilder<TInv> entity)
		where TInv : class, IInvoiceLinksTemplate
	{
		entity.OwnsMany<InvoiceEmbeddedFile>(x => x.EmbeddedFiles).ToJson();
	}
}
