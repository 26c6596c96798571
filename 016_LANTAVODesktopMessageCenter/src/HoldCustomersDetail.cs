/*
 * Splits operation records into three lists by handover state: in progress, waiting and done. Each
 * list is null until assigned.
 */
using System.Collections.Generic;

namespace LANTAVO.Desktop.MessageCenter
{
    public class HoldCustomersDetail
    {
        /// <summary>
        /// 正在交接
        /// </summary>
        public List<ImOperationRecord> TakingOverList { get; set; }

        /// <summary>
        /// 等待交接
        /// </summary>
        public List<ImOperationRecord> WaitOfTakeOverQtyList { get; set; }

        /// <summary>
        /// 交接完成
        /// </summary>
        public List<ImOperationRecord> TakeOverDoneList { get; set; }
    }
}
