/*
 * Connects a view-model interaction to a WPF view. The constructor binds the Interaction property
 * one-way to an IMvxInteraction<TRequest> on the view model. Whenever the binding sets a new
 * instance, the setter moves a weak Requested handler from the old instance to the new one. When
 * the view model raises a request, InteractionRequested runs, and the sealed subclass forwards the
 * request value to an action supplied by the view.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Wpf.Views;

namespace Zendedex.ConnectionManager.Wpf.Interactions
{
    public abstract class ModelToViewInteractionBase<TView, TModel, TRequest>
        where TView : MvxWpfView
        where TModel : MvxViewModel
    {
        private IMvxInteraction<TRequest> _interaction;
        protected readonly TView view;

        public ModelToViewInteractionBase(TView view, Expression<Func<TModel, object>> modelInteractionProperty)
        {
            this.view = view;

            var set = view.CreateBindingSet<TView, TModel>();
            set.Bind(this)
                .For(s => s.Interaction)
                .To(modelInteractionProperty)
                .OneWay();
            set.Apply();
        }

        public IMvxInteraction<TRequest> Interaction
        {
            get => _interaction;
            // The old interaction is detached before it is replaced, so an interaction that has
            // been swapped out no longer reaches this view. A null value on either side skips the
            // matching step.
            set
            {
                if (_interaction != null)
                {
                    // The weak subscription keeps the interaction's event from holding this object
                    // alive.
                    WeakEventManager<IMvxInteraction<TRequest>, MvxValueEventArgs<TRequest>>.RemoveHandler(_interaction, nameof(IMvxInteraction<TRequest>.Requested), InteractionRequested);
                }
                _interaction = value;
                if (_interaction != null)
                {
                    WeakEventManager<IMvxInteraction<TRequest>, MvxValueEventArgs<TRequest>>.AddHandler(_interaction, nameof(IMvxInteraction<TRequest>.Requested), InteractionRequested);
                }
            }
        }

        protected abstract void InteractionRequested(object sender, MvxValueEventArgs<TRequest> eventArgs);
    }

    public sealed class ModelToViewInteraction<TView, TModel, TRequest> : ModelToViewInteractionBase<TView, TModel, TRequest>
        where TView : MvxWpfView
        where TModel : MvxViewModel
    {
        private readonly Action<TRequest> action;

        public ModelToViewInteraction(TView view, Expression<Func<TModel, object>> modelInteractionProperty, Action<TRequest> action) 
            : base(view, modelInteractionProperty)
        {
            this.action = action;
        }

        /// <summary>
        /// Each request calls the stored action exactly once, passing the value from the event
        /// arguments.
        /// </summary>
        protected override void InteractionRequested(object sender, MvxValueEventArgs<TRequest> eventArgs)
        {
            action(eventArgs.Value);
        }
    }
}
