using System.ComponentModel;

namespace LANTAVO.Desktop.RestfulService.Issue.Model
{
    /// <summary>
    /// Issue环境
    /// </summary>
    public enum IssueEnvironment
    {
        /// <summary>
        /// 正式区
        /// </summary>
        [Description("正式區")]
        release,
        /// <summary>
        /// 测试区
        /// </summary>
        [Description("測試區")]
        test,
        /// <summary>
        /// 标准区
        /// </summary>
        [Description("標準區")]
        standard,
        /// <summary>
        /// Patch区
        /// </summary>
        [Description("Patch區")]
        patch
    }
}
