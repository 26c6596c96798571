/*
 * Response carrying one warning summary. The summary is not pre-created, so it stays null until
 * assigned or deserialized.
 */
namespace LANTAVO.Desktop.RestfulService.Esclientservice.Model
{
    public class WarningSummaryTotalResponse : ResponseBase
    {
        private WarningSummaryTotal warningSummaryTotal;

        public WarningSummaryTotal WarningSummaryTotal
        {
            get { return warningSummaryTotal; }
            set { warningSummaryTotal = value; }
        }
    }
}
