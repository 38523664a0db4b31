/*
 * A start/end date range with an optional period code, copied from the parsed period.
 */
namespace Seldalia.Envoice;

public class InvoicePeriod
{
    public DateOnly?      StartDate         { get; set; }
    public DateOnly?      EndDate           { get; set; }
    public EboPeriodCode? DescriptionCode   { get; set; }
    
    /// <summary>
    /// ebo must not be null; both callers check for null before calling.
    /// </summary>
    public static InvoicePeriod FromEbo(EboInvoicePeriod ebo) => new()
    {
        StartDate              = ebo.StartDate,
        EndDate                = ebo.EndDate,
        DescriptionCode        = ebo.DescriptionCode,
    };
}
