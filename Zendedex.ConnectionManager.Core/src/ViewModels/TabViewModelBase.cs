/*
 * Base for view models shown as tabs, supplying the tab's label, color, id and a fixed set of
 * commands. The constructor wires each command to a virtual action and, where present, a virtual
 * Can predicate. The base predicates all return false, so the close, reconnect and full-screen
 * commands stay disabled until a subclass overrides them. The Selected, IsInFullScreen and
 * IsInWaitState setters raise a change notice and then call UpdateTabCommands, which makes the UI
 * re-query those predicates against the new state.
 */
using System.Runtime.CompilerServices;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Groups;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Managers;
using MvvmCross.Commands;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// A base class for view models that exist in tabs
    /// </summary>
    public abstract class TabViewModelBase<TRequest>: ViewModelBase<TRequest>, ITabViewModel where TRequest: class
    {
        #region Properties

        public SecretGroup Group { get; set; }

        public virtual TabModelImage? Image => null;

        /// <summary>
        /// Defaults to the runtime type name, so each subclass gets a distinct tag without
        /// overriding.
        /// </summary>
        public virtual string Tag => GetType().Name;

        /// <summary>
        /// Defaults to the localized Title, which ViewModelBase looks up under the class name. The
        /// empty setter silently drops assignments unless a subclass overrides it.
        /// </summary>
        public virtual string Text { get => Title; set {} }

        /// <summary>
        /// Assigned once per instance at construction from the shared IdProvider.
        /// </summary>
        public string WindowId { get; set; } = IdProvider.Instance.Next;

        public virtual TabModelColor Color => TabModelColor.ContextTabColor;

        public IMvxCommand CloseCommand { get; protected set; }

        public IMvxCommand ReconnectCommand { get; protected set; }

        public IMvxCommand<int> ToggleFullScreenCommand { get; protected set; }

        public IMvxCommand EnterFullScreenModeCommand { get; protected set; }

        public IMvxCommand ExitFullScreenModeCommand { get; protected set; }

        public IMvxCommand FullScreenModeExitedCommand { get; protected set; }

        public IMvxCommand SetWaitStateCommand { get; protected set; }

        #endregion Properties

        #region Private fields

        private bool _selected;
        private bool _isInFullScreen;
        private bool _isInWaitState;

        #endregion Private fields

        #region Constructor

        public TabViewModelBase()
        {
            CloseCommand = new MvxCommand(CloseAction, CanClose);
			// Declared as a plain IMvxCommand but built as MvxCommand<bool>, so the parameter
			// passed on execute becomes the waitState argument. It has no predicate, so it is
			// always executable.
			SetWaitStateCommand = new MvxCommand<bool>(SetWaitStateAction);
            ReconnectCommand = new MvxCommand(ReconnectAction, CanReconnect);
            ToggleFullScreenCommand = new MvxCommand<int>(ToggleFullScreenAction, CanToggleFullScreen);
            EnterFullScreenModeCommand = new MvxCommand(EnterFullScreenAction, CanEnterFullScreen);
            ExitFullScreenModeCommand = new MvxCommand(ExitFullScreenAction, CanExitFullScreen);
            FullScreenModeExitedCommand = new MvxCommand(FullScreenExitedAction);
        }

        #endregion Constructor

        public virtual void Close()
        {
        }

        #region Protected Class Helpers

        protected virtual void CloseAction()
        {
        }

        protected virtual bool CanClose()
        {
            return false;
        }



        protected virtual void WillSelect()
        {
            
        }

        protected virtual void WillDeselect()
        {            
        }

        /// <summary>
        /// Raises CanExecuteChanged on the enter and exit full-screen, reconnect and close
        /// commands, so their Can predicates are re-evaluated against the current state.
        /// </summary>
        protected virtual void UpdateTabCommands()
        {
            EnterFullScreenModeCommand.RaiseCanExecuteChanged();
            ExitFullScreenModeCommand.RaiseCanExecuteChanged();
            ReconnectCommand.RaiseCanExecuteChanged();
            CloseCommand.RaiseCanExecuteChanged();
        }

        protected virtual void SetWaitStateAction(bool waitState)
        {
        }

        #endregion Protected Class Helpers

        #region Selected

        public bool Selected
        {
            get { return _selected; }
            set
            {
                // The select or deselect hook runs before _selected changes, so an override still
                // sees the previous value. It also runs when the assigned value is unchanged.
                if (!value) WillDeselect(); else WillSelect();  

                _selected = value;        
                RaisePropertyChanged(() => Selected);                
                UpdateTabCommands();
            }
        }
        
        public bool IsInFullScreen
        {
            get { return _isInFullScreen; }
            set
            {
                // There is no equality check, so assigning the same value still raises the
                // notification and refreshes the commands.
                _isInFullScreen = value;
                RaisePropertyChanged(() => IsInFullScreen);
                UpdateTabCommands();
            }
        }

        public bool IsInWaitState
        {
            get { return _isInWaitState; }
            set
            {
                _isInWaitState = value;

                RaisePropertyChanged(() => IsInWaitState);
                UpdateTabCommands();
            }
        }

        protected virtual bool CanReconnect()
        {
            return false;
        }

        protected virtual void ReconnectAction()
        {
        }        

        protected virtual bool CanToggleFullScreen(int type)
        {
            return false;
        }

        protected virtual void ToggleFullScreenAction(int type)
        {            
        }            
        
        protected virtual bool CanEnterFullScreen()
        {
            return false;
        }

        protected virtual void EnterFullScreenAction()
        {
        }

        protected virtual void ExitFullScreenAction()
        {
        }

        protected virtual bool CanExitFullScreen()
        {
            return false;
        }

        protected virtual void FullScreenExitedAction() { }

        #endregion Selected
    }


    /// <summary>
    /// Closes TRequest over DummyRequest so tab view models with no creation request need no type
    /// argument.
    /// </summary>
    public abstract class TabViewModelWithoutRequestBase: TabViewModelBase<DummyRequest>
    {
    }
}
