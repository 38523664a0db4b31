/*
 * Maps UBL payment means to a flat record of payment code, payment id and payee account fields,
 * and back. Only the first payment id is read, and on write the payee account object is built only
 * when at least one of its fields is set.
 */
using System.Linq;
using UblSharp.CommonAggregateComponents;
using UblSharp.UnqualifiedDataTypes;

namespace Seldalia.Envoice;

/// <summary>
/// Represents payment information related to a document. This includes 
/// both Romanian and EU (SEPA) bank-related information.
/// </summary>
public class EboPaymentMeans
{
    public required string Code { get; set; }
    public string? PaymentId { get; set; }
    public string? FinancialAccountId { get; set; }
    public string? FinancialAccountName { get; set; }
    public string? FinancialInstitutionBranch { get; set; }

    /// <summary>
    /// A missing PaymentID list is replaced by an empty array so FirstOrDefault yields null.
    /// Account fields are null when the payee account or its branch is absent.
    /// </summary>
    public static EboPaymentMeans FromUbl(PaymentMeansType ublPaymentMeans) =>
        new()
        {
            Code = ublPaymentMeans.PaymentMeansCode.Value.Trim(),
            PaymentId = (ublPaymentMeans.PaymentID ?? []).FirstOrDefault()?.Value?.Trim(),
            FinancialAccountId = ublPaymentMeans.PayeeFinancialAccount?.ID?.Value?.Trim(),
            FinancialAccountName = ublPaymentMeans.PayeeFinancialAccount?.Name?.Value?.Trim(),
            FinancialInstitutionBranch = ublPaymentMeans.PayeeFinancialAccount?.FinancialInstitutionBranch?.Name?.Value?.Trim()
        };

    public static PaymentMeansType ToUbl(EboPaymentMeans eboMeans)
    {
        // The test is against null, not whitespace, so an empty account name still creates the
        // account, unlike PaymentId, which is dropped when blank. Example: setting only a branch
        // gives an account with null ID and Name and that branch.
        bool hasAccount = eboMeans.FinancialAccountId != null
                          || eboMeans.FinancialInstitutionBranch != null
                          || eboMeans.FinancialAccountName != null;
        return new PaymentMeansType
        {
            PaymentMeansCode = eboMeans.Code,
            PaymentID = string.IsNullOrWhiteSpace(eboMeans.PaymentId)
                ? null
                : [new IdentifierType { Value = eboMeans.PaymentId }],
            PayeeFinancialAccount = !hasAccount
                ? null
                : new FinancialAccountType
                {
                    ID = eboMeans.FinancialAccountId,
                    Name = eboMeans.FinancialAccountName,
                    FinancialInstitutionBranch = eboMeans.FinancialInstitutionBranch == null
                        ? null
                        : new BranchType { Name = eboMeans.FinancialInstitutionBranch }
                }
        };
    }
}
