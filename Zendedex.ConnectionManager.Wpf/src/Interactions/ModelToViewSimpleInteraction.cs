/*
 * Applies the same binding pattern to interactions without a payload. The constructor stores an
 * action and binds Interaction one-way to an IMvxInteraction on the view model. The setter moves a
 * weak Requested subscription to each newly bound instance, and every raised request calls the
 * action with no argument.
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
    public class ModelToViewSimpleInteraction<TView, TModel>
        where TView : MvxWpfView
        where TModel : MvxViewModel
    {
        private IMvxInteraction _interaction;
        protected readonly TView view;
        private readonly Action action;

        public ModelToViewSimpleInteraction(TView view, Expression<Func<TModel, object>> modelInteractionProperty, Action action)
        {
            this.view = view;
            this.action = action;
            var set = view.CreateBindingSet<TView, TModel>();
            set.Bind(this)
                .For(s => s.Interaction)
                .To(modelInteractionProperty)
                .OneWay();
            set.Apply();
        }

        public IMvxInteraction Interaction
        {
            get => _interaction;
            // The old instance is unsubscribed first, so only the interaction currently bound can
            // trigger the action.
            set
            {
                if (_interaction != null)
                {
                    // Weak subscriptions let this object be collected even while the interaction
                    // it listened to stays alive.
                    WeakEventManager<IMvxInteraction, EventArgs>.RemoveHandler(_interaction, nameof(IMvxInteraction.Requested), InteractionRequested);
                }
                _interaction = value;
                if (_interaction != null)
                {
                    WeakEventManager<IMvxInteraction, EventArgs>.AddHandler(_interaction, nameof(IMvxInteraction.Requested), InteractionRequested);
                }
            }
        }

        private void InteractionRequested(object sender, EventArgs e)
        {
            action();
        }
    }
}
