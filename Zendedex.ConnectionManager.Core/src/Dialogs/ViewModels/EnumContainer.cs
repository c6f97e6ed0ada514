/*
 * Wraps an optional enum value as a display item whose Header is the value's localized name, or
 * the CommonLoc.None text when the value is null.
 */
using MvvmCross;
using MvvmCross.Localization;
using System;
using Zendedex.ConnectionManager.Core.Localization;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class EnumContainer<T> where T:struct, IConvertible
    {
        private readonly IMvxLanguageBinder _textSource;

        /// <summary>
        /// Resolved from the IoC container once per closed generic type, so ILocalization must be
        /// registered before the first container of that type is created.
        /// </summary>
        static readonly ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();

        public T? Field { get; set; }
        readonly IEnumLocalization<T> _enumLoc = localization.GetEnumLocalization<T>();
        public EnumContainer(T? type)
        {
            Field = type;
            _textSource = localization.GetTextSource(typeof(BulkEditFoldersDialogViewModel));
        }
        public string Header
        { 
            get
            {
                return Field == null ? _textSource.GetText(CommonLoc.None) : _enumLoc.ValueToLocalizedString(Field.Value);
            }
        }
        public override string ToString()
        {
            return Header;
        }
    }
}
