/*
 * Carries a party's optional contact name, phone and email, each set only at creation.
 */
namespace Seldalia.Envoice;

public class EboContact
{
	public string? Name    { get; init; }
	public string? Phone   { get; init; }
	public string? Email   { get; init; }
}
