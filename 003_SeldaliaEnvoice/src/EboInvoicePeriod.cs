/*
 * Maps a UBL period with an optional start date, end date and description code to a model, and
 * back again.
 */
using UblSharp;
using UblSharp.CommonAggregateComponents;
using UblSharp.UnqualifiedDataTypes;
using Seldalia.Utilities;


namespace Seldalia.Envoice;

public class EboInvoicePeriod
{
  public DateOnly? StartDate { get; set; }
  public DateOnly? EndDate { get; set; }
  /// <summary>
  /// ToUbl writes this as the enum's underlying integer in text, so a member with value 3 becomes
  /// the code "3".
  /// </summary>
  public EboPeriodCode? DescriptionCode { get; set; }
  
  public static EboInvoicePeriod FromUbl(PeriodType ublPeriod)
  {
    // Only the first description code is considered. If there is none, DescriptionCode stays null
    // and the lookup is never called.
    var ublCode = ublPeriod.DescriptionCode?.FirstOrDefault()?.Value;
    return new EboInvoicePeriod()
    {
      StartDate = ublPeriod.StartDate?.Value.NullIfDefault().ToDateOnly(),
      EndDate = ublPeriod.EndDate?.Value.NullIfDefault().ToDateOnly(),
      DescriptionCode = ublCode is null ? null : EboConstants.Enums.GetInvoicePeriodCode(ublCode)
    };
  }

  /// <summary>
  /// Converts an Invoice period back to its UBL equivalent
  /// </summary>
  /// <param name="eboPeriod">The Invoice Period</param>
  /// <returns>The UBL PeriodType</returns>
  public static PeriodType ToUbl(EboInvoicePeriod eboPeriod) => new()
  {
    DescriptionCode = eboPeriod.DescriptionCode != null ? [new CodeType {Value = ((int) eboPeriod.DescriptionCode).ToString()}] : null,
    StartDate = eboPeriod.StartDate == null ? null : (DateType?) eboPeriod.StartDate.Value.ToDateTime(),
    EndDate = eboPeriod.EndDate == null ? null : (DateType?) eboPeriod.EndDate.Value.ToDateTime()
  };
}
