/*
 * Holds three pairs of int counters, one Count and one Total each, for service reports, safety
 * checks and health checks, exposed through plain get/set properties.
 */
namespace LANTAVO.Desktop.RestfulService.TrainingCourses
{
    public class ERPBenefitUsageRecordInfo
    {
        /// <summary>
        /// 服务报告
        /// </summary>
        private int serviceReportCount;
        /// <summary>
        /// Paired with serviceReportCount; no code relates the count to the total, and both default
        /// to 0.
        /// </summary>
        private int serviceReportTotal;

        public int ServiceReportCount
        {
            get { return serviceReportCount; }
            set { serviceReportCount = value; }
        }

        public int ServiceReportTotal
        {
            get { return serviceReportTotal; }
            set { serviceReportTotal = value; }
        }

        /// <summary>
        /// 安全检测
        /// </summary>
        private int safeExaminationCount;
        /// <summary>
        /// Paired with safeExaminationCount; the setters do not check it against the count.
        /// </summary>
        private int safeExaminationTotal;

        public int SafeExaminationCount
        {
            get { return safeExaminationCount; }
            set { safeExaminationCount = value; }
        }

        public int SafeExaminationTotal
        {
            get { return safeExaminationTotal; }
            set { safeExaminationTotal = value; }
        }

        /// <summary>
        /// 健康检测
        /// </summary>
        private int healthExaminationCount;
        /// <summary>
        /// Paired with healthExaminationCount; the setters do not check it against the count.
        /// </summary>
        private int healthExaminationTotal;

        public int HealthExaminationCount
        {
            get { return healthExaminationCount; }
            set { healthExaminationCount = value; }
        }

        public int HealthExaminationTotal
        {
            get { return healthExaminationTotal; }
            set { healthExaminationTotal = value; }
        }
    }
}
