/*
 * One timeout prompt rule for a product's service group, which ServiceGroup_PromptSettingHelper
 * checks against a waiting time in seconds. A rule has up to two timed comparisons, an optional
 * operator joining them, an order number and display colors.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.Account
{
    /// <summary>
    /// 服务群超时提示设置表
    /// </summary>
    public class ServiceGroup_PromptSetting
    {

        private long id;
        public virtual long Id
        {
            get { return id; }
            set { id = value; }
        }

        private String productCode;
        public virtual string ProductCode
        {
            get { return productCode; }
            set { productCode = value; }
        }

        /// <summary>
        /// The helper turns only 1, 2 and 3 into a prompt level. A matching rule with any other
        /// number changes nothing.
        /// </summary>
        private int cpOrderNumber;
        public virtual int CpOrderNumber
        {
            get { return cpOrderNumber; }
            set { cpOrderNumber = value; }
        }

        /// <summary>
        /// An operator outside the six lowercase codes makes that comparison false.
        /// </summary>
        private String startCpOpr;
        /// <summary>
        /// 开始条件操作符  gt 大于、ge 大于等于、eq 等于、ne 不等于、lt 小于、le 小于等于
        /// </summary>
        public virtual string StartCpOpr
        {
            get { return startCpOpr; }
            set { startCpOpr = value; }
        }

        /// <summary>
        /// A null time disables that side of the rule, whatever operator is stored.
        /// </summary>
        private int? startCpTime;
        /// <summary>
        /// 开始条件时间
        /// </summary>
        public virtual int? StartCpTime
        {
            get { return startCpTime; }
            set { startCpTime = value; }
        }

        /// <summary>
        /// When both times are set, the helper honors only the exact lowercase "and" or "or". Any
        /// other non-null text means the rule never matches. Null falls back to checking the start
        /// condition alone.
        /// </summary>
        private String logicOpr;
        /// <summary>
        /// 条件逻辑操作符  and 并且、or 或者（表示两个条件要怎么叠加）
        /// </summary>
        public virtual string LogicOpr
        {
            get { return logicOpr; }
            set { logicOpr = value; }
        }

        private String endCpOpr;
        /// <summary>
        /// 结束条件操作符 gt 大于、ge 大于等于、eq 等于、ne 不等于、lt 小于、le 小于等于
        /// </summary>
        public virtual string EndCpOpr
        {
            get { return endCpOpr; }
            set { endCpOpr = value; }
        }

        private int? endCpTime;
        /// <summary>
        /// 结束条件时间
        /// </summary>
        public virtual int? EndCpTime
        {
            get { return endCpTime; }
            set { endCpTime = value; }
        }

        private string backgroundColor;
        public virtual string BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }

        private string fontColor;
        public virtual string FontColor
        {
            get { return fontColor; }
            set { fontColor = value; }
        }
    }
}
