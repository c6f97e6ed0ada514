using System;
using System.Linq.Expressions;
using System.Windows;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Interactions
{
    /// <summary>
    /// Will bind a view elements gain/lost focus event to the model property passed in.
    /// The interaction command is passed true and false when focus is gained and lost.
    /// </summary>
    public class FocusChangedInteraction<TView, TModel> : ViewToModelCommand<TView, TModel, bool> where TView : MvxWpfView where TModel : MvxViewModel
    {
        /// <summary>
        /// Constructor object
        /// </summary>
        /// <param name="modelProperty">Model property like: vm=>DialogCommand that exposes a method as a command</param>
        public FocusChangedInteraction(TView view, Expression<Func<TModel, object>> modelProperty) : base(view, modelProperty)
        {
            // GotFocus sends true and LostFocus sends false to the model.
            AddHandlerToViewEvent("GotFocus", GotFocus);
            AddHandlerToViewEvent("LostFocus", LostFocus);
        }

        /// <summary>
        /// Sends false to the model command when focus leaves the element.
        /// </summary>
        private void LostFocus(object sender, RoutedEventArgs e)
        {
            Execute(false);
        }

        void GotFocus(object sender, RoutedEventArgs e)
        {
            Execute(true);
        }
    }
}
