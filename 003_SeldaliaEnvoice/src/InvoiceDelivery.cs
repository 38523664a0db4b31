/*
 * Turns a delivery record into its invoice form. The party name passes through
 * NullIfWhitespacePunctuation, the address is converted only when present, and the date is copied
 * unchanged.
 */
using Seldalia.Utilities;

namespace Seldalia.Envoice;

public class InvoiceDelivery
{
	public InvoiceAddress? Address     { get; set; }
	public DateOnly?       DeliveryDate{ get; set; }
	public string?         PartyName   { get; set; }

	/// <remarks>See rules BT-72.</remarks>
	public static InvoiceDelivery FromEbo(InvoiceBuilderCtx ctx, EboDelivery delivery)
	{
		return new InvoiceDelivery
		{
			PartyName = delivery.PartyName.NullIfWhitespacePunctuation(),
			Address = delivery.Address is null ? null : InvoiceAddress.FromEbo(ctx, delivery.Address),
			DeliveryDate = delivery.DeliveryDate,
		};
	}
}
