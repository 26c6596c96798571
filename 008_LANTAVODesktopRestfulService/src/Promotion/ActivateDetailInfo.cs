namespace LANTAVO.Desktop.RestfulService.Promotion
{
    /// <summary>
    /// 运营活动列表明细
    /// </summary>
    public class ActivateDetailInfo
    {
        /// <summary>
        /// 触发时机
        /// </summary>
        public string OccasionType
        {
            get;
            set;
        }

        /// <summary>
        /// 营销活动Id
        /// </summary>
        public string PromotionActivateId
        {
            get;
            set;
        }

        /// <summary>
        /// 适用系统 ERPGUIDE,UGUIDE,CS
        /// </summary>
        public string UseSystem
        {
            // Held as plain text. Nothing here restricts it to the systems listed in its summary.
            get;
            set;
        }
    }
}
