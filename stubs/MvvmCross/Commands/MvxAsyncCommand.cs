// Stand-in for MvvmCross 6.4 (not served by any registry): a command running an asynchronous action.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MvvmCross.Commands
{
    public class MvxAsyncCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;
        private readonly bool _allowConcurrentExecutions;
        private int _concurrentExecutions;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public bool IsRunning => _concurrentExecutions > 0;

        public bool CanExecute(object parameter)
        {
            return (_allowConcurrentExecutions || !IsRunning) && (_canExecute == null || _canExecute());
        }

        public bool CanExecute()
        {
            return CanExecute(null);
        }

        public void Execute(object parameter)
        {
            // As in MvvmCross, the task is not awaited here: a failure of the action stays in the task.
            ExecuteAsync(parameter);
        }

        public void Execute()
        {
            Execute(null);
        }

        public async Task ExecuteAsync(object parameter = null)
        {
            if (!CanExecute(parameter))
                return;

            Interlocked.Increment(ref _concurrentExecutions);
            RaiseCanExecuteChanged();
            try
            {
                await _execute().ConfigureAwait(true);
            }
            finally
            {
                Interlocked.Decrement(ref _concurrentExecutions);
                RaiseCanExecuteChanged();
            }
        }
    }
}
