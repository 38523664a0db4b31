/*
 * Holds one payment method from the parsed invoice: its code, payment id and account details.
 */
namespace Seldalia.Envoice;

public class InvoicePaymentMeans
{
    public string Code { get; set; }
    
    public string PaymentId { get; set; }
    
    public string FinancialAccountId { get; set; }

    public string FinancialAccountName { get; set; }

    public string FinancialInstitutionBranch { get; set; }

    /// <summary>
    /// Copies the five string fields unchanged, with no lookup or validation; Invoice.FromEbo calls
    /// it once per parsed payment means.
    /// </summary>
    public static InvoicePaymentMeans FromEbo(EboPaymentMeans ebo)
    {
        return new InvoicePaymentMeans
        {
            Code                      = ebo.Code,
            PaymentId                 = ebo.PaymentId,
            FinancialAccountName      = ebo.FinancialAccountName,
            FinancialAccountId        = ebo.FinancialAccountId,
            FinancialInstitutionBranch = ebo.FinancialInstitutionBranch,
        };
    }
}
