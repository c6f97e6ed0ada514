/*
 * Rebuilds a repository's view model when the repository is unlocked or its connection settings
 * change. Each handler looks up the current model in _repositoryData by id. It maps a fresh one
 * from _externalStorageRepository on a background task, connects it and loads its folder tree. It
 * then swaps the new model into Repositories and _repositoryData at the old model's position,
 * carrying the selection over to the new object. Cancellation and unpublished-connection
 * exceptions are ignored; any other exception is shown to the user and logged.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Messages;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<Zendedex.ConnectionManager.Core.Dialogs.Interactions.DummyRequest>
    {
        private async void Handle(RepositoryUnlockedMessage message)
        {
            try
            {
                var existingViewModel =
                    _repositoryData[message.RepositoryId];

                var index = Repositories.IndexOf(existingViewModel);
                // If the old model is no longer listed, no reload is attempted.
                if (index == -1)
                    return;

                _log.Debug("Reloading repository " + existingViewModel.Name);

                RepositoryViewModel mappedModel = null;
                // Mapping, connecting and tree loading run off the calling thread; mappedModel is
                // only read after this await completes.
                await Task.Run(async () =>
                {
                    mappedModel = _mapper.Map<RepositoryViewModel>(
                        _externalStorageRepository.GetRepository(message.RepositoryId));
                    await mappedModel.ConnectToRepository();
                    await mappedModel.LoadFolderTreeFromRepository();
                });

                var isSelected = false;
                if (CurrentSelectedItem is RepositoryViewModel selected)
                    isSelected = selected.Id == message.RepositoryId;

                // The index is looked up again because Repositories may have changed during the
                // await; if the old model was removed meanwhile, the reloaded model is dropped.
                index = Repositories.IndexOf(existingViewModel);
                if (index == -1)
                    return;
                // Writing into the same slot keeps the list order unchanged.
                Repositories[index] = mappedModel;
                _repositoryData[mappedModel.Id] = mappedModel;

                if (isSelected)
                {
                    //Must reselect if already selected
                    await SelectItem(mappedModel);
                }
                // The replaced node gets a fresh model, so the expand handling runs again for it.
                OnExpandTreeViewNodeInteractionResult(mappedModel);
                // Bindings are told the whole collection changed after the slot replacement.
                await RaisePropertyChanged(nameof(Repositories));
            }
            catch (OperationCanceledException)  { }
            catch (ConnectionCanceledByUserException) { }
            catch (ConnectionUnpublishedException) { }
            catch (Exception general)
            {
                //General exception will catch the error in the async method and not throw it...
                await _commonPopUpService.ShowErrorMessageToUser(general.Message);
                _log.Error(string.Format(TplResources.UnhandledExceptionalMessageFormat, general));
            }
        }


        private async void Handle(RepositoryConnectionSettingsChangedMessage message)
        {
            try
            {
                var existingViewModel = _repositoryData[
                    message.RepositoryId];

                RepositoryViewModel updatedViewModel = null;
                await Task.Run(async () =>
                {
                    updatedViewModel = _mapper.Map<RepositoryViewModel>(_externalStorageRepository.GetRepository(message.RepositoryId));
                    await updatedViewModel.ConnectToRepository();
                    await updatedViewModel.LoadFolderTreeFromRepository();
                });

                // Selection is decided before the swap: if the model being replaced was selected,
                // the new model is selected in its place, and a different selection is reapplied
                // as is.
                var selectedRepository = _repositoryData.Values.Where(x => x.IsSelected).FirstOrDefault();
                if (selectedRepository == existingViewModel)
                    selectedRepository = updatedViewModel;
                // With nothing selected, a folder-selected message carrying nulls and false flags
                // is published instead.
                if (selectedRepository != null)
                    await SelectItem(selectedRepository);
                else
                    _messenger.Publish(new RepositoryFolderSelectedMessage(this, null, null, false, false));

                // The new model takes the old model's list position, and the dictionary entry is
                // written under the new model's id.
                Repositories[Repositories.IndexOf(existingViewModel)] = updatedViewModel;
                _repositoryData[updatedViewModel.Id] = updatedViewModel;
                OnExpandTreeViewNodeInteractionResult(updatedViewModel);
            }
            catch (OperationCanceledException) { }
            catch (ConnectionCanceledByUserException) { }
            catch (ConnectionUnpublishedException) { }
            catch (Exception general)
            {
                //General exception will catch the error in the async method and not throw it...
                await _commonPopUpService.ShowErrorMessageToUser(general.Message);
                _log.Error(string.Format(TplResources.UnhandledExceptionalMessageFormat, general));
            }
        }
    }
}
