// Stand-in for MvvmCross 6.4's WPF view presenter (MvvmCross.Platforms.Wpf, not served by any registry). Each
// window it knows (the root given to it, then every window it shows) keeps a stack of the views shown in it.
// [MvxWindowPresentation] views open as windows (modal ones with ShowDialog); other views become the content
// of the window named by the attribute's WindowIdentifier (or the last one opened); closing pops the view or
// closes its window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Wpf.Presenters
{
    public interface IMvxWpfViewPresenter : IMvxViewPresenter
    {
    }

    public class MvxWpfViewPresenter : MvxAttributeViewPresenter, IMvxWpfViewPresenter
    {
        private IMvxWpfViewLoader _wpfViewLoader;

        public MvxWpfViewPresenter(ContentControl contentControl)
        {
            if (contentControl is Window window)
                window.Closed += Window_Closed;
            FrameworkElementsDictionary.Add(contentControl, new Stack<FrameworkElement>());
        }

        protected IMvxWpfViewLoader WpfViewLoader => _wpfViewLoader ?? (_wpfViewLoader = Mvx.IoCProvider.Resolve<IMvxWpfViewLoader>());

        protected Dictionary<ContentControl, Stack<FrameworkElement>> FrameworkElementsDictionary { get; } =
            new Dictionary<ContentControl, Stack<FrameworkElement>>();

        public override MvxBasePresentationAttribute CreatePresentationAttribute(Type viewModelType, Type viewType)
        {
            if (viewType.IsSubclassOf(typeof(Window)))
                return new MvxWindowPresentationAttribute();
            return new MvxContentPresentationAttribute();
        }

        public override void RegisterAttributeTypes()
        {
            AttributeTypesToActionsDictionary.Add(
                typeof(MvxWindowPresentationAttribute),
                new MvxPresentationAttributeAction
                {
                    ShowAction = (viewType, attribute, request) =>
                        ShowWindow(WpfViewLoader.CreateView(request), (MvxWindowPresentationAttribute)attribute, request),
                    CloseAction = (viewModel, attribute) => CloseWindow(viewModel)
                });

            AttributeTypesToActionsDictionary.Add(
                typeof(MvxContentPresentationAttribute),
                new MvxPresentationAttributeAction
                {
                    ShowAction = (viewType, attribute, request) =>
                        ShowContentView(WpfViewLoader.CreateView(request), (MvxContentPresentationAttribute)attribute, request),
                    CloseAction = (viewModel, attribute) => CloseContentView(viewModel)
                });
        }

        protected virtual Task<bool> ShowWindow(FrameworkElement element, MvxWindowPresentationAttribute attribute, MvxViewModelRequest request)
        {
            Window window;
            if (element is IMvxWindow mvxWindow)
            {
                window = (Window)element;
                mvxWindow.Identifier = attribute.Identifier ?? element.GetType().Name;
            }
            else if (element is Window normalWindow)
            {
                window = normalWindow;
            }
            else
            {
                window = new MvxWindow { Content = element, Identifier = attribute.Identifier ?? element.GetType().Name };
            }

            window.Closed += Window_Closed;
            FrameworkElementsDictionary.Add(window, new Stack<FrameworkElement>());
            if (!(element is Window))
                FrameworkElementsDictionary[window].Push(element);

            if (attribute.Modal)
                window.ShowDialog();
            else
                window.Show();
            return Task.FromResult(true);
        }

        protected virtual Task<bool> ShowContentView(FrameworkElement element, MvxContentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var contentControl = FrameworkElementsDictionary.Keys.FirstOrDefault(w => (w as MvxWindow)?.Identifier == attribute.WindowIdentifier)
                                 ?? FrameworkElementsDictionary.Keys.Last();

            var views = FrameworkElementsDictionary[contentControl];
            if (!attribute.StackNavigation && views.Any())
                views.Pop();

            views.Push(element);
            contentControl.Content = element;
            return Task.FromResult(true);
        }

        public override Task<bool> Close(IMvxViewModel toClose)
        {
            return base.Close(toClose);
        }

        protected virtual Task<bool> CloseWindow(IMvxViewModel toClose)
        {
            var window = FrameworkElementsDictionary
                .Where(pair => (pair.Key as IMvxView)?.ViewModel == toClose
                               || pair.Value.Any(element => (element as IMvxView)?.ViewModel == toClose))
                .Select(pair => pair.Key)
                .OfType<Window>()
                .FirstOrDefault();

            if (window == null)
                return Task.FromResult(false);

            FrameworkElementsDictionary.Remove(window);
            window.Close();
            return Task.FromResult(true);
        }

        protected virtual Task<bool> CloseContentView(IMvxViewModel toClose)
        {
            var contentControl = FrameworkElementsDictionary.Keys.FirstOrDefault(w => (w.Content as IMvxView)?.ViewModel == toClose)
                                 ?? FrameworkElementsDictionary.Keys.LastOrDefault();
            if (contentControl == null)
                return Task.FromResult(false);

            var views = FrameworkElementsDictionary[contentControl];
            if (!views.Any() || (views.Peek() as IMvxView)?.ViewModel != toClose)
                return Task.FromResult(false);

            views.Pop();
            if (views.Any())
            {
                contentControl.Content = views.Peek();
                return Task.FromResult(true);
            }

            // A window whose last view is closed closes too.
            if (contentControl is Window window)
            {
                FrameworkElementsDictionary.Remove(window);
                window.Close();
                return Task.FromResult(true);
            }

            contentControl.Content = null;
            return Task.FromResult(true);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            var window = (Window)sender;
            window.Closed -= Window_Closed;
            FrameworkElementsDictionary.Remove(window);
        }
    }
}
