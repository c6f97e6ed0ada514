/*
 * Binds a dialog to an interaction property of its view model and calls InteractionRequested
 * whenever that interaction raises Requested. The constructor applies a one-way binding, so each
 * time the view model property changes, the Interaction setter moves the subscription from the old
 * interaction to the new one.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Wpf.Views.Dialogs;

namespace Zendedex.ConnectionManager.Wpf.Interactions
{
    /// <summary>
    /// Base class for showing a dialog view that interacts with a model
    /// </summary>
    public abstract class ModelToDialogInteractionBase<TDialog, TModel, TRequest> where TDialog : DialogViewBase where TModel : MvxViewModel
    {
        private IMvxInteraction<TRequest> interaction;

        protected readonly TDialog view;

        /// <summary>
        /// Called with the request value each time the current interaction raises Requested;
        /// subclasses decide what the dialog does with it.
        /// </summary>
        protected abstract void InteractionRequested(object sender, MvxValueEventArgs<TRequest> eventArgs);

        public ModelToDialogInteractionBase(TDialog view, Expression<Func<TModel, object>> modelInteractionProperty)
        {
            this.view = view;
            var set = view.CreateBindingSet<TDialog, TModel>();
            set.Bind(this).For(binding => binding.Interaction).To(modelInteractionProperty).OneWay();
            set.Apply();
        }

        public IMvxInteraction<TRequest> Interaction
        {
            get => interaction;
            set
            {
                // Unsubscribing first means a replaced interaction no longer reaches this dialog.
                // Null values are skipped on both sides.
                if (interaction != null)
                {
                    WeakEventManager<IMvxInteraction<TRequest>, MvxValueEventArgs<TRequest>>.RemoveHandler(interaction, "Requested", InteractionRequested);
                }
                interaction = value;
                if (interaction != null)
                {
                    // The weak subscription means the interaction alone does not keep this object
                    // alive.
                    WeakEventManager<IMvxInteraction<TRequest>, MvxValueEventArgs<TRequest>>.AddHandler(interaction, "Requested", InteractionRequested);
                }
            }
        }
    }
}
