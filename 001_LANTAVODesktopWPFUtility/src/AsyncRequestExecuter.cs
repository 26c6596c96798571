/*
 * Runs one RestSharp request task on a background thread, waits for it up to a timeout, and sends
 * the response to a success or error callback. Retries, a finishing callback and a spinner are
 * optional; the spinner is shown when the run starts and hidden through the TaskCompleted event.
 * Execute and ExecuteSynch share the fields as state. _requestTask is replaced on each retry and
 * cleared once the run ends. The task is also registered in AsyncRequestManager.DicDisposeTask
 * under this executor, so cleanup disposes only tasks that have finished. Set the request and
 * handlers through the chained setters before calling Execute or ExecuteSynch.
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
    public class AsyncRequestExecuter : CallBackTask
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
        /// Optional control that is made visible for the run and collapsed by its own TaskCompleted
        /// handler. It may be set together with _spinner; both are then shown.
        /// </summary>
        private SpinnerControl _spinnerCtrl;
        /// <summary>
        /// 请求任务
        /// </summary>
        private Task<IRestResponse> _requestTask;
        /// <summary>
        /// 自定义的请求成功响应处理程序
        /// 自定义的响应异常处理程序
        /// </summary>
        private Action<IRestResponse> _responseHandler, _errorHandler;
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
        private Func<Task<IRestResponse>> _retryFunc;
        /// <summary>
        /// 请求超时时间，默认为10秒，可自己调整
        /// </summary>
        private int _timeout = 10000;

        /// <summary>
        /// 使用旋转提示显示请求
        /// </summary>
        /// <param name="spinner"></param>
        /// <returns></returns>
        public AsyncRequestExecuter UseSpinner(Spinner spinner)
        {
            _spinner = spinner;
            _spinner.SetTaskCallBack(this);
            return this;
        }

        public AsyncRequestExecuter UseSpinnerControl(SpinnerControl spinnerCtrl)
        {
            // SpinnerControl subscribes itself to TaskCompleted here, so RaiseTaskComplete later
            // collapses it.
            spinnerCtrl.SetTaskCallBack(this);
            _spinnerCtrl = spinnerCtrl;
            return this;
        }

        /// <summary>
        /// 配置请求任务
        /// </summary>
        /// <param name="requestTask"></param>
        /// <returns></returns>
        public AsyncRequestExecuter ConfigureRequest(Task<IRestResponse> requestTask)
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
        public AsyncRequestExecuter SetRequestTimeOut(int timeout)
        {
            // Milliseconds, applied to each attempt separately. With the default 10000 and two
            // retries, a run can wait about 3 × 10 s, plus 2 × 2 s of pauses between attempts.
            _timeout = timeout;
            return this;
        }
        /// <summary>
        /// 设置请求成功处理程序
        /// </summary>
        /// <param name="responseHandler"></param>
        /// <returns></returns>
        public AsyncRequestExecuter UseResponseHander(Action<IRestResponse> responseHandler)
        {
            _responseHandler = responseHandler;
            return this;
        }
        /// <summary>
        /// 设置请求错误处理程序
        /// </summary>
        /// <param name="errorHandler"></param>
        /// <returns></returns>
        public AsyncRequestExecuter Error(Action<IRestResponse> errorHandler)
        {
            // Receives failed responses once no retries remain: a non-200 status, an
            // ErrorException, a null result or a timeout.
            _errorHandler = errorHandler;
            return this;
        }
        /// <summary>
        /// 设置异常处理程序
        /// </summary>
        /// <param name="exceptionHandler"></param>
        /// <returns></returns>
        [Obsolete("此方法已废弃，请改使用Error")]
        public AsyncRequestExecuter Exception(Action<Task> exceptionHandler)
        {
            _exceptionHandler = exceptionHandler;
            return this;
        }
        /// <summary>
        /// 设置任务结束处理程序
        /// </summary>
        /// <param name="finallyAction"></param>
        /// <returns></returns>
        public AsyncRequestExecuter SetFinallyHandler(Action finallyAction)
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
        public AsyncRequestExecuter SetRetryHandler(int retryCount, Func<Task<IRestResponse>> retryFunc)
        {
            // Each failed attempt uses up one count, so retryCount 2 means at most three attempts.
            // retryFunc must return a new request task, because a finished task cannot run again.
            _retryCount = retryCount;
            _retryFunc = retryFunc;
            return this;
        }
        /// <summary>
        /// 执行请求
        /// </summary>
        public void Execute()
        {
            // The Task returned by the overload is discarded, so the caller cannot wait on this
            // run.
            Execute(true);
        }
        /// <summary>
        /// Waits for the request on a thread-pool task and returns that task. With lockBySpinner
        /// true the spinner is shown on the calling thread; with false it is shown from another
        /// task. The spinner is shown only after the background work has been queued.
        /// </summary>
        public Task Execute(bool lockBySpinner = true)
        {
            // Captured before the background work starts. A retry replaces this variable and
            // _requestTask together.
            var task = _requestTask;
            // Set when this attempt hands over to a new Execute call. The last continuation then
            // leaves the finishing callback and disposal to that call.
            var retried = false;

            var loadTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                if (task != null)
                {
                    IDisposable tempTask = null;
                    // TryAdd does nothing if a retry has already registered this same task under
                    // this key.
                    AsyncRequestManager.DicDisposeTask.TryAdd(this, task);
                    // If the request faulted, Wait rethrows it as AggregateException, which faults
                    // this background task and reaches the OnlyOnFaulted continuation. If the wait
                    // times out, TimedOut supplies an error response instead.
                    var result = task.Wait(_timeout) ? task.Result : TimedOut();
                    if (result == null)
                    {
                        result = new RestResponse { ErrorException = new Exception("task result is empty") };
                    }
                    // Only HTTP 200 with no ErrorException counts as success. For example, 201 or
                    // 204 goes to the retry or error path.
                    if (result.StatusCode == HttpStatusCode.OK && result.ErrorException == null)
                    {
                        // Raised before the handler, so the spinner is hidden before user code
                        // runs.
                        RaiseTaskComplete();
                        RaiseEventHandler(_responseHandler, result);
                    }
                    else
                    {
                        if (_retryCount > 0 && _retryFunc != null)
                        {
                            // With _retryCount 2, the first failure logs count 1 and retries, and
                            // the second logs 0 and retries. The third failure goes to
                            // _errorHandler.
                            _retryCount--;
                            Common.LogHelper.OperationLog(LOG_NAME, "retry task count:" + _retryCount);

                            task = _requestTask;
                            //不能在task未完成时就dispose，不然ConnectedClient会抛ObjectDisposedException异常
                            if (AsyncRequestManager.DicDisposeTask.TryRemove(this, out tempTask) && tempTask != null)
                            {
                                // The registered task has completed by now, so disposing it is
                                // allowed. After a timeout, TimedOut has already removed the entry
                                // and cleared _requestTask, so nothing is disposed.
                                tempTask.Dispose();
                            }
                            else if (task != null)
                            {
                                task.Dispose();
                            }
                            // Fixed two-second pause before every retry; it blocks this pool
                            // thread.
                            System.Threading.Thread.Sleep(2000);
                            // _requestTask is replaced so that the new Execute call picks up the
                            // retried task.
                            _requestTask = task = _retryFunc();
                            AsyncRequestManager.DicDisposeTask.TryAdd(this, task);
                            retried = true;
                            // The new call runs on its own background task and is not awaited. The
                            // Task returned by the first Execute therefore completes when this
                            // attempt returns, before the retry finishes.
                            Execute(lockBySpinner);
                            return;
                        }
                        else
                        {
                            RaiseTaskComplete();
                            RaiseEventHandler(_errorHandler, result);
                        }
                    }
                }
            }).ContinueWith(t =>
            {
                // Reached only when the background work threw, for example a faulted request
                // rethrown by Wait or an exception from a handler. It hides the spinner and
                // reports each exception through ExceptionTask.
                RaiseTaskComplete();
                ExceptionTask()(t);
            }, TaskContinuationOptions.OnlyOnFaulted).ContinueWith((t) =>
            {
                // A retried run leaves the finishing work to the new run.
                if (retried)
                {
                    return;
                }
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

                    // This continuation has no option, so it runs after either outcome. t is the
                    // fault continuation's task, which has finished (ran or was cancelled) by now,
                    // so Dispose is allowed.
                    t.Dispose();
                    t = null;
                }
            });
            //锁定
            ShowSpinner(!lockBySpinner);
            return loadTask;
        }

        /// <summary>
        /// For a request still running when the wait ends. It is unregistered and let go, not
        /// disposed, because a task cannot be disposed before it completes.
        /// </summary>
        private IRestResponse TimedOut()
        {
            IDisposable running;
            // Clearing _requestTask afterwards keeps the final cleanup from disposing the
            // still-running task.
            AsyncRequestManager.DicDisposeTask.TryRemove(this, out running);
            _requestTask = null;
            // StatusCode stays at its default, which is not OK, so callers treat this as a failure
            // and may retry.
            return new RestResponse { ErrorException = new TimeoutException("request timed out") };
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
            // Invoke blocks until the UI thread has applied the change. Called from the UI thread
            // itself, it runs the change directly.
            spinnerCtrl.Dispatcher.Invoke(new System.Action(() =>
            {
                spinnerCtrl.Visibility = System.Windows.Visibility.Visible;
            }));
        }

        private void RaiseTaskComplete()
        {
            // Success is always true, also for errors and faults; the event marks the end of the
            // wait, not its outcome.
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
            // Blocks the calling thread until the request completes or times out; with isTimeOut
            // false it waits without a limit. If no request is set, it returns at once without
            // running any callback.
            var task = _requestTask;
            if (task == null)
            {
                return;
            }
            var retried = false;
            try
            {
                AsyncRequestManager.DicDisposeTask.TryAdd(this, task);
                ShowSpinner(true);
                if (isTimeOut)
                {
                    ((IAsyncResult)task).AsyncWaitHandle.WaitOne(_timeout);
                }
                else
                {
                    ((IAsyncResult)task).AsyncWaitHandle.WaitOne();
                }
                // WaitOne does not throw, so timeout and fault are checked here. A task that is
                // still running becomes a TimeoutException error response.
                if (!task.IsCompleted)
                {
                    RaiseTaskComplete();
                    RaiseEventHandler(_errorHandler, TimedOut());
                    return;
                }
                // A faulted request goes to ExceptionTask, which shows the exception and disposes
                // the task; _errorHandler is not called on this path.
                if (task.Status == TaskStatus.Faulted)
                {
                    RaiseTaskComplete();
                    ExceptionTask()(task);
                    return;
                }
                // Reading Result on a cancelled task throws. The finally block runs, then the
                // exception leaves ExecuteSynch.
                var result = task.Result;
                if (result == null)
                {
                    result = new RestResponse { ErrorException = new Exception("task result is empty.") };
                }

                if (result.StatusCode == HttpStatusCode.OK && result.ErrorException == null)
                {
                    RaiseTaskComplete();
                    RaiseEventHandler(_responseHandler, result);
                }
                else
                {
                    if (_retryCount > 0 && _retryFunc != null)
                    {
                        _retryCount--;
                        // The count is logged after the decrement, so the last retry logs 0.
                        Common.LogHelper.OperationLog(LOG_NAME, "sync retry task count:" + _retryCount);

                        task = _requestTask;
                        //不能在task未完成时就dispose，不然ConnectedClient会抛ObjectDisposedException异常
                        IDisposable tempTask = null;
                        if (AsyncRequestManager.DicDisposeTask.TryRemove(this, out tempTask) && tempTask != null)
                        {
                            tempTask.Dispose();
                        }
                        else if (task != null)
                        {
                            task.Dispose();
                        }

                        // Blocks the caller's thread for two seconds before each retry.
                        System.Threading.Thread.Sleep(2000);
                        _requestTask = task = _retryFunc();
                        AsyncRequestManager.DicDisposeTask.TryAdd(this, task);
                        retried = true;
                        // A nested call on the same thread. Its own finally block runs the
                        // finishing callback, removes the entry and clears _requestTask, so this
                        // one skips the callback and finds nothing left to dispose.
                        ExecuteSynch(isTimeOut);
                        return;
                    }
                    else
                    {
                        RaiseTaskComplete();
                        RaiseEventHandler(_errorHandler, result);
                    }
                }
            }
            finally
            {
                if (!retried)
                {
                    RaiseEventHandler(_finallyAction);
                }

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

        /// <summary>
        /// Returns a handler that, for each inner exception of a faulted task, logs it and shows a
        /// MessageBox built from the Format resource, then disposes the task. The Format resource
        /// must exist as a string, since string.Format throws on a null format.
        /// </summary>
        private static Action<Task> ExceptionTask()
        {
            return task =>
            {
                //以下处理会把异常对象丢弃
                foreach (var e in task.Exception.InnerExceptions)
                {
                    // When the exception wraps a cancellation, every inner exception of the
                    // aggregate is marked handled; the message is still shown.
                    if (e.InnerException is OperationCanceledException)
                        task.Exception.Handle(x => true);

                    var message = string.Format(Application.Current.TryFindResource("Format") as string,
                        e.GetType(), Environment.NewLine,
                        e.Source, Environment.NewLine,
                        e.Message + e.StackTrace);
                    Common.LogHelper.ExceptionLog(LOG_NAME, Application.Current.TryFindResource("ExecuteTaskMSG") as string, e);
                    MessageBox.Show(message);
                }
                // The task is faulted, so it has completed and may be disposed.
                task.Dispose();
                task = null;
            };
        }
    }
}
