/*
 * Forwards each value requested through a view model's interaction to an action supplied by the
 * caller. It reuses the base class's binding and subscription, so a dialog can react without
 * subclassing.
 */
using System;
using System.Linq.Expressions;
using Zendedex.ConnectionManager.Wpf.Views.Dialogs;
using MvvmCross.Base;
using MvvmCross.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Interactions
{
    public sealed class ModelToDialogInteraction<TDialog, TModel, TRequest> : ModelToDialogInteractionBase<TDialog, TModel, TRequest> where TDialog : DialogViewBase where TModel : MvxViewModel
    {
        /// <summary>
        /// Receives the request value each time the bound interaction fires. It is supplied once at
        /// construction.
        /// </summary>
        private readonly Action<TRequest> action;

        public ModelToDialogInteraction(TDialog view, Expression<Func<TModel, object>> modelInteractionProperty, Action<TRequest> action) : base(view, modelInteractionProperty)
        {
            this.action = action;
        }

        protected override void InteractionRequested(object sender, MvxValueEventArgs<TRequest> eventArgs)
        {
            action(eventArgs.Value);
        }
    }
}
