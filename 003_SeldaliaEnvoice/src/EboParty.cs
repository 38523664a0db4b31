/*
 * Converts a party between the UBL PartyType and the flatter EboParty, in both directions. FromUbl
 * takes each legal-entity field from the first entry that has it, keeps only the first tax scheme
 * and the first identification, and trims text. ToUbl always writes one legal entity and leaves
 * out the tax scheme, identification or contact block when its source is empty.
 */
using UblSharp.CommonAggregateComponents;

namespace Seldalia.Envoice;

public class EboParty
{
	public string?        TaxId       { get; init; }
	public string?        TaxScheme   { get; set; }
	public string?        LegalName   { get; init; }
	public string?        LegalId     { get; init; }
	public string?        LegalForm   { get; set; }
	public EboIdWithScheme? PartyId   { get; set; }
	public EboIdWithScheme? EndpointId{ get; set; }
	public EboAddress     PostalAddress { get; init; } = null!;
	public EboContact?    Contact     { get; init; }

	public static EboParty FromUbl(PartyType ublParty)
	{
		// A null PartyLegalEntity becomes an empty list, so the three queries below never see
		// null.
		List<PartyLegalEntityType> legals = (ublParty.PartyLegalEntity ?? []).ToList();
		// Each legal field is chosen on its own, so values may come from different entries. For
		// entries {CompanyID " RO1 ", RegistrationName ""} and {RegistrationName "X"}, LegalId is
		// "RO1" and LegalName is "X".
		var legalEntityId = legals.Select(r => r.CompanyID?.Value?.Trim()).Where(r => !string.IsNullOrWhiteSpace(r)).FirstOrDefault();
		// First() throws InvalidOperationException when no entry has a non-blank registration
		// name, so a party with no legal name cannot be read.
		var legalName = legals.Select(r => r.RegistrationName?.Value?.Trim()).Where(r => !string.IsNullOrWhiteSpace(r)).First()!;
		var legalForm = legals.Select(r => r.CompanyLegalForm?.Value?.Trim()).Where(r => !string.IsNullOrWhiteSpace(r)).FirstOrDefault();
		// Only the first tax scheme entry is kept.
		var taxScheme = (ublParty.PartyTaxScheme ?? []).FirstOrDefault();

		// PartyId keeps the first identification whose ID value is non-null. The contact is built
		// when at least one of email, name or phone is non-null, so a value of only whitespace
		// still gives a contact, holding an empty string after Trim.
		return new EboParty
		{
			LegalId = legalEntityId, LegalName = legalName, LegalForm = legalForm,
			TaxId = taxScheme?.CompanyID?.Value?.Trim(), TaxScheme = taxScheme?.TaxScheme?.ID.Value?.Trim(),
			PartyId = (ublParty.PartyIdentification ?? []).Where(r => r.ID?.Value is not null).Select(r => EboIdWithScheme.FromUbl(r.ID)).FirstOrDefault(),
			EndpointId = ublParty.EndpointID?.Value is null ? null : EboIdWithScheme.FromUbl(ublParty.EndpointID),
			PostalAddress = EboAddress.FromUbl(ublParty.PostalAddress),
			Contact = ublParty.Contact is not null && (ublParty.Contact.ElectronicMail?.Value is not null || ublParty.Contact.Name?.Value is not null || ublParty.Contact.Telephone?.Value is not null) ? new EboContact
			{
				Email = ublParty.Contact.ElectronicMail?.Value?.Trim(),
				Name = ublParty.Contact.Name?.Value?.Trim(),
				Phone = ublParty.Contact.Telephone?.Value?.Trim()
			} : null
		};
	}

	/// <remarks>See rules PR-007, PR-CO-09, PR-CO-10, PR-CO-11.</remarks>
	public static PartyType ToUbl(EboParty eboParty)
	{
		// One legal entity is always written, even when all three of its fields are null.
		// PostalAddress is read below without a null check, so it must be set.
		PartyType ublParty = new PartyType
		{
			PartyLegalEntity =
			[
				new()
				{
					CompanyID = eboParty.LegalId,
					RegistrationName = eboParty.LegalName,
					CompanyLegalForm = eboParty.LegalForm
				}
			]
		};
		// The tax block is left out only when both TaxId and TaxScheme are blank. If only one is
		// set, the other is written as it is, possibly null.
		ublParty.PartyTaxScheme = (string.IsNullOrWhiteSpace(eboParty.TaxId) && string.IsNullOrWhiteSpace(eboParty.TaxScheme)) ? null! : [
			new()
			{
				CompanyID = eboParty.TaxId,
				TaxScheme = new() { ID = eboParty.TaxScheme }
			}
		];
		ublParty.PartyIdentification = eboParty.PartyId is not null ? [
			new()
			{
				ID = new()
				{
					Value = eboParty.PartyId.Id,
					schemeID = eboParty.PartyId.Scheme
				}
			}
		] : null!;
		ublParty.PostalAddress = new AddressType
		{
			StreetName = eboParty.PostalAddress.StreetName,
			AdditionalStreetName = eboParty.PostalAddress.AdditionalStreetName,
			CityName = eboParty.PostalAddress.CityName,
			PostalZone = eboParty.PostalAddress.PostalZone,
			CountrySubentity = eboParty.PostalAddress.CountrySubentity,
			Country = new() { IdentificationCode = eboParty.PostalAddress.CountryCode }
		};
		// A non-null Contact is copied field by field, even when all three of its fields are null.
		ublParty.Contact = eboParty.Contact is not null ? new()
		{
			Name = eboParty.Contact.Name,
			ElectronicMail = eboParty.Contact.Email,
			Telephone = eboParty.Contact.Phone
		} : null;

		return ublParty;
	}
}
