using System.Windows.Interop;

namespace LANTAVO.Desktop.Components.IM.Utils
{
    /// <summary>
    /// 闪烁操作枚举
    /// </summary>
    public enum falshType : uint
    {
        /// <summary>
        /// 停止闪烁
        /// </summary>
        FLASHW_STOP = 0,
        /// <summary>
        /// 只闪烁标题
        /// </summary>
        FALSHW_CAPTION = 1,
        /// <summary>
        /// 只闪烁任务栏
        /// </summary>
        FLASHW_TRAY = 2,
        /// <summary>
        /// 同时闪烁
        /// </summary>
        FLASHW_ALL = 3,
        /// <summary>
        /// 闪烁
        /// </summary>
        FLASHW_TIMER = 4,
        /// <summary>
        /// 闪烁连续直至收到ForegroundWindow消息
        /// </summary>
        FLASHW_TIMERNOFG = 12,
        /// <summary>
        ///  表示窗口将一直闪烁，直到用户将其激活
        /// </summary>
        FLASHW_PARAM1 = 6,
        /// <summary>
        /// 表示系统在窗口被激活之前一直持续地闪烁点击窗体将使系统停止对窗体标题栏及任务栏的闪烁
        /// </summary>
        FLASHW_PARAM2 = 14,
    }
}
