using System;

namespace LANTAVO.Desktop.Document
{
    /// <summary>
    /// Shared events for uploads and downloads. T is the event data used for the Completed, Failed,
    /// Paused and Canceled events.
    /// </summary>
    public interface ISupportTransmissionChanged<T>
        where T : EventArgs
    {
        /// <summary>
        /// 重置状态
        /// </summary>
        void Reset();

        /// <summary>
        /// 进度改变
        /// </summary>
        event EventHandler<ProgressEventArgs> ProgressChanged;

        /// <summary>
        /// 速度改变
        /// </summary>
        event EventHandler<SpeedEventArgs> SpeedChanged;

        /// <summary>
        /// 完成事件
        /// </summary>
        event EventHandler<T> Completed;

        /// <summary>
        /// 失败事件
        /// </summary>
        event EventHandler<T> Failed;

        /// <summary>
        /// 暂停
        /// </summary>
        event EventHandler<T> Paused;

        /// <summary>
        /// 已取消
        /// </summary>
        event EventHandler<T> Canceled;
    }
}
