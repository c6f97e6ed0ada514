using MvvmCross.Localization;
using MvvmCross.ViewModels;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    ///  A base class for view models
    /// </summary>
    public abstract class ViewModelBase<TRequest>: MvxViewModel<TRequest> where TRequest : class
    {
        /// <summary>
        /// Returns text data 
        /// </summary>
        public IMvxLanguageBinder TextSource => new MvxLanguageBinder(Globals.NamespaceText, GetType().Name);

        /// <summary>
        /// Binding title
        /// </summary>
        public virtual string Title => TextSource.GetText("Title");
		
        #region Public Class Prep Methods

        /// <summary>
        /// Does nothing on purpose, so overrides can safely call base.Prepare.
        /// </summary>
        public override void Prepare(TRequest parameter)
        {
        }

        #endregion        
    }
}
