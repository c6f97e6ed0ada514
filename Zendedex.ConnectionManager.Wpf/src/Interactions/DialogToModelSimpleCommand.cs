using System;
using System.Linq.Expressions;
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
    public class DialogToModelSimpleCommand<TDialog, TModel> where TDialog : DialogViewBase where TModel : MvxViewModel
    {
        /// <summary>
        /// Same pattern as the request-typed variant, for commands that take no argument.
        /// </summary>
        protected readonly TDialog dialog;
        /// <summary>
        /// Constructs command object
        /// </summary>
        /// <param name="modelProperty">Model property that exposes a method as a command</param>
        public DialogToModelSimpleCommand(TDialog dialog, Expression<Func<TModel, object>> modelProperty)
        {
            this.dialog = dialog;
            var set = dialog.CreateBindingSet<TDialog, TModel>();
            // OneWay binding: the view model's command replaces Command whenever the property
            // changes.
            set.Bind(this).For(binding => binding.Command).To(modelProperty).OneWay();
            set.Apply();
        }

        public IMvxCommand Command { get; set; }

        /// <summary>
        /// Simply executes the model property command
        /// </summary>
        public void Execute()
        {
            // Throws if the binding has not supplied a command yet.
            Command.Execute();
        }
    }
}
