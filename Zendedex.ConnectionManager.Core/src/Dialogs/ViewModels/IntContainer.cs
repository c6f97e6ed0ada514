/*
 * Wraps an optional integer as a display item whose Header and ToString give the number's text, or
 * the CommonLoc.None text when it is null.
 */
using MvvmCross;
using MvvmCross.Localization;
using Zendedex.ConnectionManager.Core.Localization;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class IntContainer
    {
        private readonly IMvxLanguageBinder _textSource;

        static readonly ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();

        public int? Field { get; set; }
        
        public IntContainer(int? type)
        {
            Field = type;
            _textSource = localization.GetTextSource(typeof(BulkEditFoldersDialogViewModel));
        }
        public string Header
        { 
            get
            {
                // Calling ToString on a null int? would give an empty string, so null is checked
                // first to show the None text instead.
                return Field == null ? _textSource.GetText(CommonLoc.None) : Field.ToString();
            }
        }
        public override string ToString()
        {
            return Header;
        }
    }
}
