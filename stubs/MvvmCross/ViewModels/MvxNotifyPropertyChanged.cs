// Stand-in for MvvmCross 6.4 (not served by any registry): property change notification with interception.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
    public enum MvxInpcInterceptionResult
    {
        NotIntercepted,
        RaisePropertyChanged,
        DoNotRaisePropertyChanged,
        RaisePropertyChanging,
        DoNotRaisePropertyChanging,

        // Not in MvvmCross (quirk Q1): the code returns it where it means NotIntercepted.
        NotHandled = NotIntercepted
    }

    public interface IMvxNotifyPropertyChanged : INotifyPropertyChanged, INotifyPropertyChanging
    {
        Task RaisePropertyChanged<T>(Expression<Func<T>> property);

        Task RaisePropertyChanged(string whichProperty = "");

        Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs);

        Task RaiseAllPropertiesChanged();
    }

    public abstract class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, IMvxNotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            return RaisePropertyChanged(GetPropertyName(property));
        }

        public virtual Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
        {
            return RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));
        }

        public virtual Task RaiseAllPropertiesChanged()
        {
            return RaisePropertyChanged(new PropertyChangedEventArgs(string.Empty));
        }

        public virtual Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            if (InterceptRaisePropertyChanged(changedArgs) != MvxInpcInterceptionResult.DoNotRaisePropertyChanged)
            {
                InvokeOnMainThread(() => PropertyChanged?.Invoke(this, changedArgs));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// This always returns true and no handler can cancel the change, so SetProperty always
        /// stores the new value; in MvvmCross the changing event args can cancel, and SetProperty
        /// then leaves the value unchanged and returns false.
        /// </summary>
        protected virtual bool RaisePropertyChanging([CallerMemberName] string whichProperty = "")
        {
            var changingArgs = new PropertyChangingEventArgs(whichProperty);
            PropertyChanging?.Invoke(this, changingArgs);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            RaisePropertyChanging(propertyName);
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            return MvxInpcInterceptionResult.NotIntercepted;
        }

        private static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            var body = property.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            if (body is MemberExpression member)
                return member.Member.Name;
            throw new ArgumentException("Property expression must be of the form '() => SomeProperty'", nameof(property));
        }
    }
}
