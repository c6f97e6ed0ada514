/*
 * Lets a WPF view call commands on its view model. Each class binds its Command property one-way
 * to a command on the view model, chosen by an expression. Execute forwards to that command, and
 * the typed class also passes a request value. Command stays null until the binding supplies it,
 * so Execute needs the binding to have resolved first.
 */
using System;
using System.Linq.Expressions;
using System.Windows;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Wpf.Views;

namespace Zendedex.ConnectionManager.Wpf.Interactions
{
    public class ViewToModelCommand<TView, TModel, TRequest>
        where TView : MvxWpfView
        where TModel : MvxViewModel
    {
        protected readonly TView view;

        public ViewToModelCommand(TView view, Expression<Func<TModel, object>> modelProperty)
        {
            this.view = view;

            var set = view.CreateBindingSet<TView, TModel>();
            set.Bind(this)
                .For(s => s.Command)
                .To(modelProperty)
                .OneWay();
            set.Apply();
        }

        public IMvxCommand<TRequest> Command { get; set; }

        /// <summary>
        /// Virtual, so a subclass can replace how a request reaches the bound command.
        /// </summary>
        public virtual void Execute(TRequest request)
        {
            Command.Execute(request);
        }

        /// <summary>
        /// Subscribes weakly to a routed event on the view by name. A subclass's handler can then
        /// call Execute when the event fires, without the view keeping this object alive.
        /// </summary>
        protected void AddHandlerToViewEvent(string eventName, EventHandler<RoutedEventArgs> handler)
        {
            WeakEventManager<MvxWpfView, RoutedEventArgs>.AddHandler(view, eventName, handler);
        }
    }

    public class ViewToModelSimpleCommand<TView, TModel>
        where TView : MvxWpfView
        where TModel : MvxViewModel
    {
        protected readonly TView view;

        public ViewToModelSimpleCommand(TView view, Expression<Func<TModel, object>> modelProperty)
        {
            this.view = view;

            var set = view.CreateBindingSet<TView, TModel>();
            set.Bind(this)
                .For(s => s.Command)
                .To(modelProperty)
                .OneWay();
            set.Apply();
        }

        public IMvxCommand Command { get; set; }

        /// <summary>
        /// Runs the bound parameterless command, which must already have been set through the
        /// binding.
        /// </summary>
        public void Execute()
        {
            Command.Execute();
        }
    }
}
