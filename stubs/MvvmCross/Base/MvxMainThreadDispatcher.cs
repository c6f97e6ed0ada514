// Stand-in for MvvmCross 6.4 (not served by any registry): the main-thread dispatcher.
using System;
using System.Threading;

namespace MvvmCross.Base
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action, bool maskExceptions = true);

        bool IsOnMainThread { get; }
    }

    /// <summary>
    /// Runs actions on the thread that created it (through that thread's SynchronizationContext, e.g. the WPF
    /// dispatcher); without a context, or when already on that thread, the action runs at once.
    /// </summary>
    public class MvxMainThreadDispatcher : MvxSingleton<IMvxMainThreadDispatcher>, IMvxMainThreadDispatcher
    {
        private readonly SynchronizationContext _context;
        private readonly int _mainThreadId;

        public MvxMainThreadDispatcher()
        {
            _context = SynchronizationContext.Current;
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public virtual bool IsOnMainThread => _context == null || Thread.CurrentThread.ManagedThreadId == _mainThreadId;

        public virtual bool RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            if (IsOnMainThread)
            {
                ExceptionMaskedAction(action, maskExceptions);
            }
            else
            {
                _context.Send(_ => ExceptionMaskedAction(action, maskExceptions), null);
            }

            return true;
        }

        protected static void ExceptionMaskedAction(Action action, bool maskExceptions)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                if (!maskExceptions)
                    throw;
                Logging.MvxLog.Instance?.Log(Logging.MvxLogLevel.Error, () => "Exception masked " + exception, exception);
            }
        }

        // Runs the action through the current dispatcher, or at once where none is set.
        internal static void Run(Action action, bool maskExceptions = true)
        {
            var dispatcher = Instance;
            if (dispatcher == null)
                action();
            else
                dispatcher.RequestMainThreadAction(action, maskExceptions);
        }
    }

    public abstract class MvxMainThreadDispatchingObject
    {
        protected void InvokeOnMainThread(Action action, bool maskExceptions = true)
        {
            MvxMainThreadDispatcher.Run(action, maskExceptions);
        }
    }
}
