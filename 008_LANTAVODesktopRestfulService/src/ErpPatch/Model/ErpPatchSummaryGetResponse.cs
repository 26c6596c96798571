/*
 * Response model for the patch summary call, adding two counters to ResponseBase: patches already
 * updated and patches still needing an update.
 */
namespace LANTAVO.Desktop.RestfulService.ErpPatch.Model
{
    public class ErpPatchSummaryGetResponse:ResponseBase
    {
        private int updatedNum;

        public int UpdatedNum
        {
            get => updatedNum;
            set => updatedNum = value;
        }

        private int needUpdateNum;

        public int NeedUpdateNum
        {
            get => needUpdateNum;
            set => needUpdateNum = value;
        }
    }
}
