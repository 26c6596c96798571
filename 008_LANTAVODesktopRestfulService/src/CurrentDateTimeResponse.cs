/*
 * Holds the calendar service's reply: the service's current date-time and the list of global
 * market break times.
 */
using System;
using System.Collections.Generic;
using System.Linq; using System.Text;

namespace LANTAVO.Desktop.RestfulService
{
    /// <summary>
    /// 当前日期休市返回对象
    /// </summary>
    public class CurrentDateTimeResponse
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public CurrentDateTimeResponse()
        {
            // The list starts empty, so a new instance never has null here, though the public
            // setter can still replace it.
            BreakTimeLines = new List<DateTimeOffset>();
        }

        /// <summary>
        /// EsCloud当前日期
        /// </summary>
        public DateTimeOffset CurrentDateTime
        { get; set; }

        /// <summary>
        /// 系统全节休市时间
        /// </summary>
        public List<DateTimeOffset> BreakTimeLines
        { get; set; }

    }
}
