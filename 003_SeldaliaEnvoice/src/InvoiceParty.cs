/*
 * Builds the normalised party record for an invoice seller or buyer from the parsed source party.
 * FromEbo picks the fiscal id and looks for a trade registry id in several fields. It keeps the
 * legal id and legal form text only when they add to those ids, builds a lookup key through
 * MakeKey, and merges emails from the contact and the endpoint id.
 */
using System.Text;
using Seldalia.Utilities;
using MimeKit;

namespace Seldalia.Envoice;

public class InvoiceParty {
    public required string Key { get; set; }
    public PartyKeyType KeyType { get; set; }
    public required string FiscalId { get; set; }
    public string? TradeRegistryId { get; set; }
    public string? MiscCompanyId { get; set; }
    public required string LegalName { get; set; }
    public string? LegalForm { get; set; }
    public required InvoiceAddress Address { get; set; }
    public required InvoiceContact Contact { get; set; }

    public static InvoiceParty FromEbo(InvoiceBuilderCtx ctx, EboParty party, bool isExternal) {
        var taxId = StrUtils.NullIfWhitespace(party.TaxId);
        // A tax id that is only the country prefix, in any case, carries no number and is dropped,
        // so the fiscal id then falls back to LegalId.
        if (taxId != null && string.Equals(taxId.Trim(), EboConstants.Romanian.CountryCode, StringComparison.OrdinalIgnoreCase)) {
            taxId = null;
        }

        var fiscalId = taxId ?? StrUtils.NullIfWhitespace(party.LegalId);
        Guard.NotNull(fiscalId, nameof(fiscalId));

        // LegalId is reused only when the tax id supplied the fiscal id. Otherwise it already is
        // the fiscal id and would add nothing as a registry or misc id.
        var legalId = taxId == null ? null : party.LegalId;
        var tradeRegistryId = legalId == null ? null : BizUtils.ExtractTradeRegistryId(legalId);
        // The sources are tried in turn, legal id, then party id, then legal form, and the first
        // one that yields a registry id wins.
        if (tradeRegistryId == null && !string.IsNullOrWhiteSpace(party.PartyId?.Id)) {
            tradeRegistryId = BizUtils.ExtractTradeRegistryId(party.PartyId!.Id);
        }
        if (tradeRegistryId == null && !StrUtils.IsNullOrWhitespace(party.LegalForm)) {
            tradeRegistryId = BizUtils.ExtractTradeRegistryId(party.LegalForm);
        }

        // Keeps the value only if it holds more than the already known ids.
        string? KeepIfExtraInfo(string? original) {
            if (original == null) {
                return null;
            }

            // Known ids and labels are cut out, then punctuation and whitespace, and the original
            // is kept only if something remains. With fiscalId 'RO123' and no registry id, 'RO
            // 123.' becomes ' .' and then empty, giving null. 'SRL RO123' leaves 'SRL', so it is
            // returned whole.
            var rest = original.Trim();
            if (!StrUtils.IsNullOrWhitespace(tradeRegistryId)) {
                rest = rest.Replace(tradeRegistryId!, "", StringComparison.OrdinalIgnoreCase);
                rest = rest.Replace("EUID", "", StringComparison.OrdinalIgnoreCase);
                rest = rest.Replace("ROONRC", "", StringComparison.OrdinalIgnoreCase);
                rest = rest.Replace("Nr. Reg. Com.", "", StringComparison.OrdinalIgnoreCase);
                rest = rest.Replace("Nr. Ord. Reg. Com.", "", StringComparison.OrdinalIgnoreCase);
            }
            if (!StrUtils.IsNullOrWhitespace(fiscalId)) {
                var fiscalDigits = fiscalId!.Replace(EboConstants.Romanian.CountryCode, "", StringComparison.OrdinalIgnoreCase);
                if (fiscalDigits.Length > 0) {
                    rest = rest.Replace(fiscalDigits, "", StringComparison.OrdinalIgnoreCase);
                }
                rest = rest.Replace(EboConstants.Romanian.CountryCode, "", StringComparison.OrdinalIgnoreCase);
            }

            rest = new string(rest.Where(x => !char.IsPunctuation(x) && !char.IsWhiteSpace(x)).ToArray());
            return rest.Length != 0 ? original : null;
        }

        var miscCompanyId = KeepIfExtraInfo(legalId);
        var legalForm = KeepIfExtraInfo(party.LegalForm);
        var (key, keyType) = MakeKey(fiscalId!, party, isExternal);

        var email = party.Contact == null ? null : StrUtils.NullIfWhitespacePunctuation(party.Contact.Email);
        var endpoint = party.EndpointId == null ? null : StrUtils.NullIfWhitespacePunctuation(party.EndpointId.Id);
        // Both fields are parsed as address lists, and the union drops exact duplicates using a
        // case-sensitive comparison.
        var contactEmails = email == null ? new HashSet<string>() : GetUniqueEmails(email);
        var endpointEmails = endpoint == null ? new HashSet<string>() : GetUniqueEmails(endpoint);

        return new InvoiceParty {
            LegalName = party.LegalName,
            Key = key,
            KeyType = keyType,
            FiscalId = fiscalId!,
            TradeRegistryId = tradeRegistryId,
            MiscCompanyId = miscCompanyId,
            LegalForm = legalForm,
            Address = InvoiceAddress.FromEbo(ctx, party.PostalAddress),
            Contact = new InvoiceContact {
                Emails = contactEmails.Union(endpointEmails).ToList(),
                Name = party.Contact == null ? null : StrUtils.NullIfWhitespacePunctuation(party.Contact.Name),
                Phone = party.Contact == null ? null : StrUtils.NullIfWhitespacePunctuation(party.Contact.Phone)
            }
        };
    }

    /// <summary>
    /// Returns a key and its kind, trying the cases in this order: external, placeholder CNP, NIF,
    /// fiscal id, CNP, and finally unknown. Every branch except the fiscal id branch adds a text
    /// prefix to the key.
    /// </summary>
    public static (string, PartyKeyType) MakeKey(string fiscalId, EboParty? party, bool isExternal = false) {
        Guard.NotNull(fiscalId, nameof(fiscalId));
        var trimmed = fiscalId.Trim();

        // External parties skip all parsing, so the same id gives a different key when the party
        // is external than when it is not.
        if (isExternal) {
            return ("ext--" + trimmed, PartyKeyType.External);
        }

        if (trimmed == EboConstants.Data.NullCnp) {
            Guard.NotNull(party, nameof(party));
            var address = party.PostalAddress;
            // Fields are written as label|value| pairs, with a null or blank value rendered as
            // empty, for example 'LegalName|X|CountryCode|RO|CountrySubentity||'. LegalName and
            // CountryCode are trimmed without a null check, so both must be present. Changing a
            // label, the order or the trimming changes every hash.
            var sb = new StringBuilder();
            sb.Append($"LegalName|{StrUtils.NullIfWhitespace(party.LegalName.Trim())}|");
            sb.Append($"CountryCode|{StrUtils.NullIfWhitespace(address.CountryCode.Trim())}|");
            sb.Append($"CountrySubentity|{(address.CountrySubentity == null ? null : StrUtils.NullIfWhitespace(address.CountrySubentity.Trim()))}|");
            sb.Append($"CityName|{(address.CityName == null ? null : StrUtils.NullIfWhitespace(address.CityName.Trim()))}|");
            sb.Append($"PostalZone|{(address.PostalZone == null ? null : StrUtils.NullIfWhitespace(address.PostalZone.Trim()))}|");
            sb.Append($"StreetName|{(address.StreetName == null ? null : StrUtils.NullIfWhitespace(address.StreetName.Trim()))}|");
            sb.Append($"AdditionalStreetName|{(address.AdditionalStreetName == null ? null : StrUtils.NullIfWhitespace(address.AdditionalStreetName.Trim()))}|");
            var hash = FileUtils.CalculateSha256(Encoding.UTF8.GetBytes(sb.ToString()));
            return ("nullcnp--" + hash, PartyKeyType.NullCnp);
        }

        var numeric = trimmed;
        // Strips leading country prefixes case-insensitively, however many there are, so 'roRO123'
        // becomes '123'.
        var guard = new IterationGuard(20);
        while (true) {
            guard.Next();
            if (!numeric.StartsWith(EboConstants.Romanian.CountryCode, StringComparison.OrdinalIgnoreCase)) {
                break;
            }
            numeric = numeric.Substring(2);
        }

        // A 13-digit number starting with 9 is classed as a NIF before the fiscal id and CNP
        // parsers see it.
        if (numeric.Length == 13 && numeric[0] == '9' && numeric.All(x => char.IsDigit(x))) {
            return ("nif--" + numeric, PartyKeyType.Nif);
        }

        var roFiscalId = RoFiscalId.TryParse(numeric, out var parsedFiscalId) ? parsedFiscalId : null;
        if (roFiscalId is not null) {
            return (roFiscalId.Numeric.ToString(), PartyKeyType.FiscalId);
        }

        var cnp = RoCnp.TryParse(numeric, out var parsedCnp) ? parsedCnp : null;
        if (cnp is not null) {
            return ("cnp--" + cnp.Normalized, PartyKeyType.Cnp);
        }

        // The fallback keeps the trimmed input with its country prefix, unlike the NIF and fiscal
        // id branches.
        return ("unknown--" + trimmed, PartyKeyType.Unknown);
    }

    /// <summary>
    /// Parses the string with MimeKit and keeps only the bare addresses, dropping display names. An
    /// unparsable string yields an empty set. Mailboxes inside a group are taken one level deep,
    /// and group members that are not mailboxes are skipped.
    /// </summary>
    private static HashSet<string> GetUniqueEmails(string str) {
        if (!InternetAddressList.TryParse(str, out var addresses)) {
            return new HashSet<string>();
        }

        var emails = new HashSet<string>();
        foreach (var address in addresses) {
            if (address is GroupAddress group) {
                foreach (var member in group.Members) {
                    if (member is MailboxAddress memberMailbox) {
                        emails.Add(memberMailbox.Address);
                    }
                }
            }
            if (address is MailboxAddress mailbox) {
                emails.Add(mailbox.Address);
            }
        }
        return emails;
    }
}
