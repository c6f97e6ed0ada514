// Stand-in for MvvmCross 6.4 (not served by any registry): the view presenter the navigation hands requests to.
using System;
using System.Threading.Tasks;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public class MvxPresentationHint
    {
    }

    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);

        Task<bool> ChangePresentation(MvxPresentationHint hint);

        void AddPresentationHintHandler<THint>(Func<THint, Task<bool>> action) where THint : MvxPresentationHint;

        Task<bool> Close(IMvxViewModel toClose);
    }
}
