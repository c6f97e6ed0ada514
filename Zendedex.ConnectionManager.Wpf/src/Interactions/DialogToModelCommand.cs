using System;
using System.Linq.Expressions;
using System.Windows;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Wpf.Views.Dialogs;

namespace Zendedex.ConnectionManager.Wpf.Interactions
{
    /// <summary>
    /// Binds a dialog view element to the model
    /// </summary>
    /// <typeparam name="TDialog">Dialog type</typeparam>
    /// <typeparam name="TModel">Model type</typeparam>
    /// <typeparam name="TRequest">Request type</typeparam>
    public class DialogToModelCommand<TDialog, TModel, TRequest> where TDialog : DialogViewBase where TModel : MvxViewModel
    {
        protected readonly TDialog dialog;

        /// <summary>
        /// Constructs command object
        /// </summary>
        public DialogToModelCommand(TDialog dialog, Expression<Func<TModel, object>> modelProperty)
        {
            this.dialog = dialog;
            // The binding set ties this object's Command to the view model property; it does
            // nothing until Apply runs.
            var set = dialog.CreateBindingSet<TDialog, TModel>();
            // OneWay means the view model supplies the command and changes never flow back.
            set.Bind(this).For(binding => binding.Command).To(modelProperty).OneWay();
            set.Apply();
        }

        public IMvxCommand<TRequest> Command { get; set; }

        /// <summary>
        /// Simply executes the model property command with the specified request
        /// </summary>
        public virtual void Execute(TRequest request)
        {
            // Command stays null until the binding delivers a value, so Execute before then
            // throws.
            Command.Execute(request);
        }

        /// <summary>
        /// Adds an event handler to the element that triggers this dialog control
        /// </summary>
        protected void AddHandlerToViewEvent(string eventName, EventHandler<RoutedEventArgs> handler)
        {
            // Weak subscription keeps the dialog event from holding this object alive.
            WeakEventManager<DialogViewBase, RoutedEventArgs>.AddHandler(dialog, eventName, handler);
        }
    }
}
