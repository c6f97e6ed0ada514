/*
 * Wraps an optional string as a display item whose Header and ToString return the string itself,
 * or the CommonLoc.None text when it is unset.
 */
using MvvmCross;
using MvvmCross.Localization;
using Zendedex.ConnectionManager.Core.Localization;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class StringContainer
    {
        private readonly IMvxLanguageBinder _textSource;

        static readonly ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();

        public string Field { get; set; }
        
        public StringContainer(string type)
        {
            Field = type;
            _textSource = localization.GetTextSource(typeof(BulkEditFoldersDialogViewModel));
        }
        public string Header
        { 
            get
            {
                // Both null and empty count as unset, so a container built with "" also shows the
                // None text, while a whitespace-only string is shown as it is.
                return string.IsNullOrEmpty(Field) ? _textSource.GetText(CommonLoc.None) : Field;
            }
        }
        public override string ToString()
        {
            return Header;
        }
    }
}
