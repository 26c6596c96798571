using System;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// Constants for the mall module; MillisecondsTimeout is in milliseconds, so 5000 is five
    /// seconds.
    /// </summary>
    class ContextParameter
    {
        /// <summary>
        /// 课程表
        /// </summary>
        public const string CourseTableName = "mall_course";

        /// <summary>
        /// 课程套餐表
        /// </summary>
        public const string CoursePackageTableName = "mall_coursepackage";

        /// <summary>
        /// 服务表
        /// </summary>
        public const string ServiceTableName = "mall_service";

        /// <summary>
        /// Mall模块的评论类型
        /// </summary>
        public const Int32 EvaluationCategory = 7;
        /// <summary>
        ///  延迟程序的时间间隔，单位毫秒
        /// </summary>
        public const Int32 MillisecondsTimeout = 5000;
    }
}
