// Stand-in for MvvmCross 6.4 (not served by any registry): commands that run their action and honour CanExecute.
using System;
using System.Windows.Input;
using MvvmCross.Base;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();

        void Execute();

        bool CanExecute();
    }

    public interface IMvxCommand<T> : ICommand
    {
        void RaiseCanExecuteChanged();

        void Execute(T parameter);

        bool CanExecute(T parameter);
    }

    public class MvxCommandBase
    {
        /// <summary>
        /// Handlers are held strongly in this stub, whereas MvvmCross by default keeps them weakly
        /// through its command helper.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            MvxMainThreadDispatcher.Run(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Func<bool> _canExecute;
        private readonly Action _execute;

        public MvxCommand(Action execute)
            : this(execute, null)
        {
        }

        public MvxCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public bool CanExecute()
        {
            return CanExecute(null);
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }

        public void Execute()
        {
            Execute(null);
        }
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand, IMvxCommand<T>
    {
        private readonly Func<T, bool> _canExecute;
        private readonly Action<T> _execute;

        public MvxCommand(Action<T> execute)
            : this(execute, null)
        {
        }

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(ToT(parameter));
        }

        public bool CanExecute()
        {
            return CanExecute(null);
        }

        public bool CanExecute(T parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(ToT(parameter));
            }
        }

        public void Execute()
        {
            Execute(null);
        }

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(parameter);
            }
        }

        private static T ToT(object parameter)
        {
            if (parameter == null)
                return default(T);
            if (parameter is T typed)
                return typed;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
                return (T)Enum.Parse(target, parameter.ToString());
            return (T)Convert.ChangeType(parameter, target);
        }
    }
}
