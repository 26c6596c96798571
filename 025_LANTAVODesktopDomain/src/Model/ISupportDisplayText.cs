namespace LANTAVO.Desktop.Domain.Model
{
    /// <summary>
    /// 绑定控件时的显示文本
    /// </summary>
    public interface ISupportDisplayText
    {
        /// <summary>
        /// 绑定控件时的显示文本
        /// </summary>
        string DisplayText { get; }
    }
}
