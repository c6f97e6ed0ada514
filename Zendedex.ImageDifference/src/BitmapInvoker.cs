/*
 * Runs bitmap delegates on one dedicated worker thread and hands each result back to the calling
 * thread synchronously. Each Invoke overload takes a lock, stores its handle and delegate in
 * shared fields, signals the worker, and blocks until the worker signals back. The worker loops:
 * it waits for a request, runs whichever delegate field is set, clears it, and writes the return
 * value or caught exception into _result. The caller then reads _result and rethrows it if it is
 * an exception.
 */
using System;
using System.Threading;
using System.Windows.Media.Imaging;

namespace Zendedex.ImageDifference {
    public class BitmapInvoker : IDisposable {
        #region " synchronization properties "
        /// <summary>
        /// Created and started in the constructor. As a foreground thread, it stays alive, blocked
        /// on the request event, until Dispose aborts it.
        /// </summary>
        private readonly Thread _syncThread;
        #endregion

        #region " synchronization fields "
        /// <summary>
        /// Request slots are written by a caller under _syncRoot and read by the worker. The worker
        /// nulls each slot after running it.
        /// </summary>
        private BitmapSourceHandle _sourceHandle;
        private Action<BitmapSource> _sourceAction;
        private Func<BitmapSource, object> _sourceFunc;

        private WriteableBitmapHandle _writeableHandle;
        private Action<WriteableBitmap> _writeableAction;
        private Func<WriteableBitmap, object> _writeableFunc;

        private Func<object> _dynamicFunc;

        /// <summary>
        /// Holds the last func's return value or the exception caught from the last delegate.
        /// Callers read it once _receiveEvent fires.
        /// </summary>
        private object _result;
        #endregion

        #region " invocation "
        private void ConsumeInvocationQueue() {
            try {
                while (true)
                {
                    // Blocks until an Invoke call has filled a slot and set the request event.
                    _requestEvent.WaitOne();
                    try
                    {
                        // Actions are checked before funcs. Each branch nulls its slot so a later
                        // wake-up does not run it again.
                        if (_sourceAction != null)
                        {
                            _sourceAction(_sourceHandle.BitmapSource);
                            _sourceAction = null;
                            _sourceHandle = null;
                        }
                        if (_writeableAction != null)
                        {
                            _writeableAction(_writeableHandle.WriteableBitmap);
                            _writeableAction = null;
                            _writeableHandle = null;
                        }

                        if (_sourceFunc != null)
                        {
                            _result = _sourceFunc(_sourceHandle.BitmapSource);
                            _sourceFunc = null;
                            _sourceHandle = null;
                        }
                        if (_writeableFunc != null)
                        {
                            _result = _writeableFunc(_writeableHandle.WriteableBitmap);
                            _writeableFunc = null;
                            _writeableHandle = null;
                        }

                        if (_dynamicFunc != null)
                        {
                            _result = _dynamicFunc();
                            _dynamicFunc = null;
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // shutdown pending
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // forward exceptions
                        _result = ex;
                        // On failure every slot is cleared, so a partly run request is not
                        // repeated on the next request.
                        _sourceAction = null; _sourceFunc = null; _sourceHandle = null;
                        _writeableAction = null; _writeableFunc = null; _writeableHandle = null;
                        _dynamicFunc = null;
                    }
                    // Signalled after both success and a caught exception, so the waiting caller
                    // wakes either way.
                    _receiveEvent.Set();
                }
            }
            catch (ThreadAbortException) { }
        }
        #endregion

        #region " invokers "
        public BitmapInvoker() {
            _syncThread = new Thread(ConsumeInvocationQueue);
            _syncThread.Start();
        }

        /// <summary>
        /// Serialises Invoke calls so only one request uses the shared slots at a time. Each
        /// auto-reset event below releases one waiter and then resets.
        /// </summary>
        private readonly object _syncRoot = new object();
        private readonly AutoResetEvent _requestEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent _receiveEvent = new AutoResetEvent(false);

        /// <summary>
        /// Runs the action on the worker thread and blocks until it ends. An exception from the
        /// action is cleared from _result and rethrown here.
        /// </summary>
        public void Invoke(BitmapSourceHandle handle, Action<BitmapSource> action)
        {
            lock (_syncRoot)
            {
                _sourceHandle = handle;
                _sourceAction = action;
                _requestEvent.Set();
                _receiveEvent.WaitOne();
                if (_result is Exception)
                {
                    var exception = _result;
                    _result = null;
                    throw exception as Exception;
                }
            }
        }

        public void Invoke(WriteableBitmapHandle handle, Action<WriteableBitmap> action)
        {
            lock (_syncRoot)
            {
                _writeableHandle = handle;
                _writeableAction = action;
                _requestEvent.Set();
                _receiveEvent.WaitOne();
                if (_result is Exception) {
                    object exception = _result;
                    _result = null;
                    throw exception as Exception;
                }
            }
        }

        /// <summary>
        /// Example: a func returning 640 leaves 640 in _result, which this call returns once the
        /// worker signals.
        /// </summary>
        public object Invoke(BitmapSourceHandle handle, Func<BitmapSource, object> func)
        {
            lock (_syncRoot)
            {
                _sourceHandle = handle;
                _sourceFunc = func;
                _requestEvent.Set();
                _receiveEvent.WaitOne();
                if (_result is Exception) {
                    object exception = _result;
                    _result = null;
                    throw exception as Exception;
                }
                return _result;
            }
        }

        public object Invoke(WriteableBitmapHandle handle, Func<WriteableBitmap, object> func)
        {
            lock (_syncRoot)
            {
                _writeableHandle = handle;
                _writeableFunc = func;
                _requestEvent.Set();
                _receiveEvent.WaitOne();
                if (_result is Exception) {
                    object exception = _result;
                    _result = null;
                    throw exception as Exception;
                }
                return _result;
            }
        }

        /// <summary>
        /// The handle-returning func is stored as Func&lt;object&gt; through delegate covariance
        /// and runs with no handle argument.
        /// </summary>
        public object Invoke(Func<BitmapSourceHandle> func)
        {
            lock (_syncRoot)
            {
                _dynamicFunc = func;
                _requestEvent.Set();
                _receiveEvent.WaitOne();
                if (_result is Exception) {
                    object exception = _result;
                    _result = null;
                    throw exception as Exception;
                }
                return _result;
            }
        }
        #endregion

        #region " IDisposable "
        /// <summary>
        /// The abort raises ThreadAbortException in the worker, which the inner catch rethrows so
        /// the outer catch ends the loop.
        /// </summary>
        public void Dispose() {
            _syncThread.Abort();
        }
        #endregion
    }
}
