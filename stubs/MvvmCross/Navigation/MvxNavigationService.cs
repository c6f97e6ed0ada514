// Stand-in for MvvmCross 6.4 (not served by any registry): navigation that creates view models through the
// IoC provider, runs Prepare and Initialize, hands the request to the registered view presenter (if any) and
// completes result navigations on Close.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    /// <summary>
    /// Unlike MvvmCross's MvxNavigationService, this stub raises no WillNavigate, DidNavigate,
    /// WillClose or DidClose events, and it shows and closes through a presenter taken from the IoC
    /// provider rather than through the view dispatcher.
    /// </summary>
    public class MvxNavigationService : IMvxNavigationService
    {
        // The completion of each result navigation still open, by view model.
        private readonly ConditionalWeakTable<IMvxViewModel, TaskCompletionSource<object>> _openResults =
            new ConditionalWeakTable<IMvxViewModel, TaskCompletionSource<object>>();

        public MvxNavigationService(IMvxViewModelLoader viewModelLoader)
        {
            ViewModelLoader = viewModelLoader;
        }

        protected IMvxViewModelLoader ViewModelLoader { get; }

        // The presenter registered in the IoC provider; none is needed: then the view model is only kept.
        protected virtual IMvxViewPresenter ViewPresenter
        {
            get
            {
                IMvxViewPresenter presenter = null;
                Mvx.IoCProvider?.TryResolve(out presenter);
                return presenter;
            }
        }

        public Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModelResult<TResult>
        {
            return Navigate<TParameter, TResult>(typeof(TViewModel), param, presentationBundle, cancellationToken);
        }

        public async Task<bool> Navigate<TViewModel, TParameter>(TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            // Each Navigate overload here ignores presentationBundle, whereas MvvmCross copies it
            // into the request's PresentationValues for the presenter.
            var request = new MvxViewModelInstanceRequest(typeof(TViewModel));
            var viewModel = (IMvxViewModel<TParameter>)ViewModelLoader.LoadViewModel(request, null);
            request.ViewModelInstance = viewModel;
            viewModel.Prepare();
            viewModel.Prepare(param);
            return await Show(viewModel, request).ConfigureAwait(false);
        }

        public async Task<bool> Navigate<TViewModel>(IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
        {
            var request = new MvxViewModelInstanceRequest(typeof(TViewModel));
            var viewModel = ViewModelLoader.LoadViewModel(request, null);
            request.ViewModelInstance = viewModel;
            viewModel.Prepare();
            return await Show(viewModel, request).ConfigureAwait(false);
        }

        public async Task<TResult> Navigate<TParameter, TResult>(Type viewModelType, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var request = new MvxViewModelInstanceRequest(viewModelType);
            var viewModel = ViewModelLoader.LoadViewModel(request, null);
            request.ViewModelInstance = viewModel;

            var completion = new TaskCompletionSource<object>();
            if (viewModel is IMvxViewModelResult<TResult> resultViewModel)
                resultViewModel.CloseCompletionSource = completion;
            _openResults.Remove(viewModel);
            _openResults.Add(viewModel, completion);

            if (cancellationToken.CanBeCanceled)
                cancellationToken.Register(() => Close(viewModel, default(CancellationToken)));

            viewModel.Prepare();
            if (viewModel is IMvxViewModel<TParameter> parameterViewModel)
                parameterViewModel.Prepare(param);

            await Show(viewModel, request).ConfigureAwait(false);

            if (cancellationToken.IsCancellationRequested)
                return default(TResult);

            try
            {
                return (TResult)await completion.Task.ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Closed without a result (or cancelled).
                return default(TResult);
            }
        }

        public async Task<bool> Navigate(IMvxViewModel viewModel, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var request = new MvxViewModelInstanceRequest(viewModel);
            viewModel.Prepare();
            return await Show(viewModel, request).ConfigureAwait(false);
        }

        public async Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param, IMvxBundle presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var request = new MvxViewModelInstanceRequest(viewModel);
            viewModel.Prepare();
            viewModel.Prepare(param);
            return await Show(viewModel, request).ConfigureAwait(false);
        }

        public virtual async Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
        {
            var presenter = ViewPresenter;
            bool closed;
            if (presenter != null)
            {
                closed = await OnMainThread(() => presenter.Close(viewModel)).ConfigureAwait(false);
            }
            else
            {
                // No view: the view model's end is run here, as its view would on closing.
                viewModel.ViewDestroy(true);
                closed = true;
            }

            if (closed && _openResults.TryGetValue(viewModel, out var completion))
            {
                _openResults.Remove(viewModel);
                completion.TrySetCanceled();
            }

            return closed;
        }

        public virtual async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result, CancellationToken cancellationToken = default)
        {
            _openResults.TryGetValue(viewModel, out var completion);
            completion = viewModel.CloseCompletionSource ?? completion;

            // Kept from the view model while it closes, so that its destruction does not cancel the result.
            viewModel.CloseCompletionSource = null;
            _openResults.Remove(viewModel);

            var closed = await Close((IMvxViewModel)viewModel, cancellationToken).ConfigureAwait(false);
            if (closed)
            {
                completion?.TrySetResult(result);
                return true;
            }

            viewModel.CloseCompletionSource = completion;
            if (completion != null)
                _openResults.Add(viewModel, completion);
            return false;
        }

        private async Task<bool> Show(IMvxViewModel viewModel, MvxViewModelRequest request)
        {
            try
            {
                await viewModel.Initialize().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // As with MvvmCross's initialize task, a failing Initialize is logged, not thrown to the navigator.
                MvxLog.Instance?.ErrorException("Exception in Initialize of " + viewModel.GetType().Name, exception);
            }

            var presenter = ViewPresenter;
            if (presenter == null)
                return true;

            return await OnMainThread(() => presenter.Show(request)).ConfigureAwait(false);
        }

        // Presenters work on views, so they are called on the main thread (where a dispatcher is set).
        private static Task<bool> OnMainThread(Func<Task<bool>> presenterCall)
        {
            Task<bool> task = null;
            Base.MvxMainThreadDispatcher.Run(() => task = presenterCall(), false);
            return task;
        }
    }
}
