/*
 * Runs a RestSharp request task typed to TResult on a background thread and waits for it up to a
 * timeout. The success handler receives only the deserialized Data; the error handler receives the
 * whole response. Retries, a finishing callback and a spinner work as in the untyped executor. The
 * retry step for both Execute and ExecuteSynch lives in ErrorCore. It takes the new task from the
 * retry function, registers it in AsyncRequestManager.DicDisposeTask under this executor, and
 * starts a fresh run of the same kind. A run that handed over to a retry skips the finishing
 * callback and disposal, leaving both to the last run.
 */
using LANTAVO.Desktop.Core;
using RestSharp;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace LANTAVO.Desktop.WPF.Utility
{
    /// <summary>
    /// 请求执行器
    /// </summary>
    public class AsyncRequestExecuter<TResult> : CallBackTask
    {
        #region Cosntructor
        public AsyncRequestExecuter() { }
        #endregion

        private const string LOG_NAME = "AsyncRequestExecuter";
        /// <summary>
        /// 旋转提示
        /// </summary>
        private Spinner _spinner;
        /// <summary>
        /// Optional control, made visible when a run starts and collapsed by its own TaskCompleted
        /// handler.
        /// </summary>
        private SpinnerControl _spinnerCtrl;
        /// <summary>
        /// 请求任务
        /// </summary>
        private Task<IRestResponse<TResult>> _requestTask;
        /// <summary>
        /// 自定义的请求成功响应处理程序
        /// 自定义的响应异常处理程序
        /// </summary>
        private Action<TResult> _responseHandler;
        /// <summary>
        /// Receives the whole response, including status and ErrorException, unlike
        /// _responseHandler, which gets only Data.
        /// </summary>
        private Action<IRestResponse<TResult>> _errorHandler;
        /// <summary>
        /// 异常处理程序
        /// </summary>
        private Action<Task> _exceptionHandler;
        /// <summary>
        /// 请求完成后执行的Action
        /// </summary>
        private Action _finallyAction;
        /// <summary>
        /// 请求重试次数
        /// </summary>
        private int _retryCount;
        /// <summary>
        /// 重试任务
        /// </summary>
        private Func<Task<IRestResponse<TResult>>> _retryFunc;
        /// <summary>
        /// 请求超时时间，默认为10秒，可自己调整
        /// </summary>
        private int _timeout = 10000;

        /// <summary>
        /// 使用旋转提示显示请求
        /// </summary>
        /// <param name="spinner"></param>
        /// <returns></returns>
        public AsyncRequestExecuter<TResult> UseSpinner(Spinner spinner)
        {
            _spinner = spinner;
            _spinner.SetTaskCallBack(this);
            return this;
        }

        public AsyncRequestExecuter<TResult> UseSpinnerControl(SpinnerControl spinnerCtrl)
        {
            // The control subscribes itself to TaskCompleted, so RaiseTaskComplete later collapses
            // it.
            spinnerCtrl.SetTaskCallBack(this);
            _spinnerCtrl = spinnerCtrl;
            return this;
        }

        /// <summary>
        /// 配置请求任务
        /// </summary>
        /// <param name="requestTask"></param>
        /// <returns></returns>
        public AsyncRequestExecuter<TResult> ConfigureRequest(Task<IRestResponse<TResult>> requestTask)
        {
            // Execute and ExecuteSynch only wait on this task; nothing here starts it.
            _requestTask = requestTask;
            return this;
        }
        /// <summary>
        /// 设置请求超时时间，默认为10秒
        /// 此时间大于后台请求时间，则发生异常，需要调用方设置
        /// </summary>
        /// <param name="timeout">超时时间</param>
        /// <returns></returns>
        public AsyncRequestExecuter<TResult> SetRequestTimeOut(int timeout)
        {
            // Milliseconds per attempt. With the default 10000 and two retries, waiting can reach
            // about 30 s, plus 4 s of pauses.
            _timeout = timeout;
            return this;
        }
        /// <summary>
        /// 设置请求成功处理程序
        /// </summary>
        /// <param name="responseHandler"></param>
        /// <returns></returns>
        public AsyncRequestExecuter<TResult> UseResponseHander(Action<TResult> responseHandler)
        {
            // Receives only result.Data, not the status code or the headers.
            _responseHandler = responseHandler;
            return this;
        }
        /// <summary>
        /// 设置请求错误处理程序
        /// </summary>
        /// <param name="errorHandler"></param>
        /// <returns></returns>
        public AsyncRequestExecuter<TResult> Error(Action<IRestResponse<TResult>> errorHandler)
        {
            _errorHandler = errorHandler;
            return this;
        }
        /// <summary>
        /// 设置异常处理程序
        /// </summary>
        /// <param name="exceptionHandler"></param>
        /// <returns></returns>
        [Obsolete("此方法已废弃，请改使用Error")]
        public AsyncRequestExecuter<TResult> Exception(Action<Task> exceptionHandler)
        {
            _exceptionHandler = exceptionHandler;
            return this;
        }
        /// <summary>
        /// 设置任务结束处理程序
        /// </summary>
        /// <param name="finallyAction"></param>
        /// <returns></returns>
        public AsyncRequestExecuter<TResult> SetFinallyHandler(Action finallyAction)
        {
            _finallyAction = finallyAction;
            return this;
        }
        /// <summary>
        /// 设置请求重试策略
        /// </summary>
        /// <param name="retryCount"></param>
        /// <param name="retryFunc"></param>
        /// <returns></returns>
        public AsyncRequestExecuter<TResult> SetRetryHandler(int retryCount, Func<Task<IRestResponse<TResult>>> retryFunc)
        {
            // Each failed attempt uses one count, so retryCount 2 allows up to three attempts.
            // retryFunc must return a new task each time it is called.
            _retryCount = retryCount;
            _retryFunc = retryFunc;
            return this;
        }
        /// <summary>
        /// 执行请求
        /// </summary>
        public void Execute()
        {
            // The returned Task is discarded here.
            Execute(true);
        }
        /// <summary>
        /// Waits for the request on a thread-pool task and returns that task. The returned task
        /// completes before any retry it started has finished.
        /// </summary>
        public Task Execute(bool lockBySpinner = true)
        {
            var task = _requestTask;

            // Shared with the fault continuation, so an exception from a handler can be reported
            // together with the response that led to it.
            IRestResponse<TResult> result = null;
            // True once ErrorCore has started a retry; the last continuation then skips the
            // finishing work.
            var isRetry = false;

            var loadTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (task != null)
                {
                    AsyncRequestManager.DicDisposeTask.TryAdd(this, task);
                    // A faulted request is rethrown by Wait as AggregateException, which faults
                    // the background task. If the wait times out, TimedOut supplies an error
                    // response instead.
                    result = task.Wait(_timeout) ? task.Result : TimedOut();
                    if (result == null)
                    {
                        result = new RestResponse<TResult> { ErrorException = new Exception("task result is empty") };
                    }
                    // Success needs HTTP 200 and no ErrorException. Any other status, for example
                    // 404, goes to ErrorCore.
                    if (result.StatusCode == HttpStatusCode.OK && result.ErrorException == null)
                    {
                        RaiseTaskComplete();
                        RaiseEventHandler(_responseHandler, result.Data);
                    }
                    else
                    {
                        // ErrorCore either starts a retry and returns true, or calls _errorHandler
                        // and returns false.
                        isRetry = ErrorCore(result, lockBySpinner: lockBySpinner);
                    }
                }
            }).ContinueWith(t =>
            {
                // Separates a faulted request from an exception thrown later in the background
                // work, such as in a handler. Only a faulted request also gets ExceptionTask's
                // message box.
                if (task.Status == TaskStatus.Faulted)
                {
                    RaiseTaskComplete();
                    // _errorHandler receives the request's AggregateException before the message
                    // box is shown.
                    RaiseEventHandler(_errorHandler, new RestResponse<TResult> { ErrorException = task.Exception });
                    ExceptionTask()(task);
                }
                else
                {
                    if (result == null)
                    {
                        result = new RestResponse<TResult> { ErrorException = t.Exception };
                    }
                    else
                    {
                        // Replaces any error already on the response with the fault from the
                        // background task.
                        result.ErrorException = t.Exception;
                    }
                    RaiseEventHandler(_errorHandler, result);
                }
            }, TaskContinuationOptions.OnlyOnFaulted).ContinueWith(t =>
            {
                // This continuation has no option, so it runs after either outcome; it is skipped
                // when a retry took over.
                if (!isRetry)
                {
                    //不能在task未完成时就dispose，不然ConnectedClient会抛ObjectDisposedException异常
                    RaiseEventHandler(_finallyAction);
                    // Re-read from the field, because a timeout clears it and a retry replaces it.
                    task = _requestTask;
                    _requestTask = null;
                    IDisposable tempTask = null;
                    if (AsyncRequestManager.DicDisposeTask.TryRemove(this, out tempTask) && tempTask != null)
                    {
                        tempTask.Dispose();
                    }
                    else if (task != null)
                    {
                        task.Dispose();
                    }
                }
                // t is the fault continuation's task, which has finished by now, so disposing it
                // is allowed.
                t.Dispose();
            });
            //锁定
            ShowSpinner(!lockBySpinner);
            return loadTask;
        }

        /// <summary>
        /// Shared failure step. While retries remain, it uses one up, disposes the finished task,
        /// waits two seconds, registers the task from _retryFunc, reruns ExecuteSynch or Execute as
        /// isSync selects, and returns true. Otherwise it raises TaskCompleted, passes the response
        /// to _errorHandler and returns false. Example: with _retryCount 1, the first failure logs
        /// count 0 and retries; the next failure returns false.
        /// </summary>
        private bool ErrorCore(IRestResponse<TResult> result, bool isSync = false, bool lockBySpinner = true, bool isTimeOut = true)
        {
            if (_retryCount > 0 && _retryFunc != null)
            {
                _retryCount--;
                Common.LogHelper.OperationLog(LOG_NAME, (isSync ? "sync " : string.Empty) + "retry task count:" + _retryCount);

                var task = _requestTask;
                //不能在task未完成时就dispose，不然ConnectedClient会抛ObjectDisposedException异常
                IDisposable tempTask = null;
                // After a timeout, TimedOut has already removed the entry and cleared
                // _requestTask, so the still-running task is not disposed here.
                if (AsyncRequestManager.DicDisposeTask.TryRemove(this, out tempTask) && tempTask != null)
                {
                    tempTask.Dispose();
                }
                else if (task != null)
                {
                    task.Dispose();
                }
                // Blocks the current thread for two seconds; for ExecuteSynch, that is the
                // caller's thread.
                System.Threading.Thread.Sleep(2000);
                var newTask = _retryFunc();
                _requestTask = newTask;
                AsyncRequestManager.DicDisposeTask.TryAdd(this, newTask);
                if (isSync)
                {
                    ExecuteSynch(isTimeOut);
                }
                else
                {
                    // Starts a new background run that is not awaited. The current run ends soon
                    // after this returns.
                    Execute(lockBySpinner);
                }
                return true;
            }
            else
            {
                RaiseTaskComplete();
                RaiseEventHandler(_errorHandler, result);
                return false;
            }
        }

        /// <summary>
        /// For a request still running when the wait ends. It is unregistered and let go, not
        /// disposed, because a task cannot be disposed before it completes.
        /// </summary>
        private IRestResponse<TResult> TimedOut()
        {
            IDisposable running;
            AsyncRequestManager.DicDisposeTask.TryRemove(this, out running);
            _requestTask = null;
            // StatusCode keeps its default, which is not OK, so the response counts as a failure
            // and may trigger a retry.
            return new RestResponse<TResult> { ErrorException = new TimeoutException("request timed out") };
        }

        /// <summary>
        /// 显示等待任务进度条
        /// </summary>
        /// <param name="useTask">是否在后台任务中显示</param>
        private void ShowSpinner(bool useTask = false)
        {
            // Each spinner that is set gets shown. With useTask true, the show is started on
            // another task and not awaited.
            var spinner = _spinner;
            if (spinner != null)
            {
                if (useTask)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => { ShowSpinnerCore(spinner); });
                }
                else
                {
                    ShowSpinnerCore(spinner);
                }
            }
            var spinnerCtrl = _spinnerCtrl;
            if (spinnerCtrl != null)
            {
                if (useTask)
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => { ShowSpinnerCore(spinnerCtrl); });
                }
                else
                {
                    ShowSpinnerCore(spinnerCtrl);
                }
            }
        }

        private void ShowSpinnerCore(Spinner spinner)
        {
            spinner.ShowCore();
        }

        private void ShowSpinnerCore(SpinnerControl spinnerCtrl)
        {
            // Invoke blocks until the UI thread has applied the change.
            spinnerCtrl.Dispatcher.Invoke(new System.Action(() =>
            {
                spinnerCtrl.Visibility = System.Windows.Visibility.Visible;
            }));
        }

        private void RaiseTaskComplete()
        {
            // Success is always true; the event marks the end of the wait, not its outcome.
            if (TaskCompleted != null)
            {
                TaskCompleted(this, new TaskCallBackEventArgs() { Success = true });
            }
        }

        /// <summary>
        /// Null handlers are skipped, so every handler setter is optional.
        /// </summary>
        private void RaiseEventHandler<T>(Action<T> handler, T parameter)
        {
            if (handler != null)
            {
                handler(parameter);
            }
        }

        private void RaiseEventHandler(Action handler)
        {
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// 执行请求同步方法
        /// </summary>
        /// <param name="isTimeOut">是否断开超时连接（支持长连接设置为false）</param>
        public void ExecuteSynch(bool isTimeOut)
        {
            // Blocks the calling thread; with isTimeOut false it waits without a limit. If no
            // request is set, it returns at once and runs no callbacks.
            var task = _requestTask;
            if (task == null)
            {
                return;
            }

            IRestResponse<TResult> result = null;
            var isRetry = false;
            try
            {
                AsyncRequestManager.DicDisposeTask.TryAdd(this, task);
                ShowSpinner(true);
                if (isTimeOut)
                {
                    // On timeout, the TimeoutException is thrown into the catch below, which hands
                    // it to _errorHandler.
                    if (!task.Wait(_timeout))
                    {
                        throw TimedOut().ErrorException;
                    }
                }
                else
                {
                    // Both waits rethrow a faulted or cancelled request as AggregateException,
                    // which also lands in the catch.
                    task.Wait();
                }
                if (task.Status == TaskStatus.Faulted)
                {
                    RaiseTaskComplete();
                    ExceptionTask();
                    return;
                }
                result = task.Result;
                if (result == null)
                {
                    result = new RestResponse<TResult> { ErrorException = new Exception("task result is empty.") };
                }

                // Only HTTP 200 without ErrorException counts as success.
                if (result.StatusCode == HttpStatusCode.OK && result.ErrorException == null)
                {
                    RaiseTaskComplete();
                    RaiseEventHandler(_responseHandler, result.Data);
                }
                else
                {
                    // isSync true makes a retry rerun ExecuteSynch on this same thread.
                    isRetry = ErrorCore(result, true, isTimeOut: isTimeOut);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the try ends here, including one thrown by the response
                // handler. It is attached to the response and passed to _errorHandler.
                if (result == null) result = new RestResponse<TResult> { ErrorException = ex };
                else result.ErrorException = ex;
                RaiseTaskComplete();
                RaiseEventHandler(_errorHandler, result);
            }
            finally
            {
                // A retried run has already finished inside the nested ExecuteSynch, which ran the
                // callback and cleared the task.
                if (!isRetry)
                {
                    RaiseEventHandler(_finallyAction);

                    //不能在task未完成时就dispose，不然ConnectedClient会抛ObjectDisposedException异常
                    task = _requestTask;
                    _requestTask = null;
                    IDisposable tempTask = null;
                    if (AsyncRequestManager.DicDisposeTask.TryRemove(this, out tempTask) && tempTask != null)
                    {
                        tempTask.Dispose();
                    }
                    else if (task != null)
                    {
                        task.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a handler that logs each inner exception of a faulted task, shows it in a
        /// MessageBox built from the Format resource, and then disposes the task.
        /// </summary>
        private static Action<Task> ExceptionTask()
        {
            return task =>
            {
                //以下处理会把异常对象丢弃
                foreach (var e in task.Exception.InnerExceptions)
                {
                    // When the exception wraps a cancellation, every inner exception is marked
                    // handled; the message is still shown.
                    if (e.InnerException is OperationCanceledException)
                        task.Exception.Handle(x => true);

                    var message = string.Format(Application.Current.TryFindResource("Format") as string,
                        e.GetType(), Environment.NewLine,
                        e.Source, Environment.NewLine,
                        e.Message + e.StackTrace);
                    Common.LogHelper.ExceptionLog(LOG_NAME, Application.Current.TryFindResource("ExecuteTaskMSG") as string, e);
                    MessageBox.Show(message);
                }
                // The task is faulted and thus complete, so it may be disposed.
                task.Dispose();
                task = null;
            };
        }
    }
}
