/*
 * Builds the choices for a credential-type selector. Each CredentialsType member is wrapped in a
 * CredentialTypeContainer, whose Header and ToString give the localized enum name, or "<None>" for
 * a null type. Convert lists every member and puts a null entry first only when the bound
 * BulkValue holds no value. ConvertBack maps a selected container back to its enum value through
 * the localized text, and returns null for the "<None>" entry or a null selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Zendedex.ConnectionManager.Common.Models.Security;
using System.Globalization;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Localization;
using MvvmCross;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class CredentialTypeContainer
    {
        public CredentialTypeContainer(CredentialsType? type)
        {
            CredentialsType = type;
        }
        
        private static readonly ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
        public CredentialsType? CredentialsType { get; set; }
        public string Header
        {
            get
            {
                if (CredentialsType.HasValue)
                {
                    return enumLocalization.ValueToLocalizedString(CredentialsType.Value);
                }

                return "<None>";
            }
        }

        /// <summary>
        /// This instance initializer reads the static localization field, which is already set by
        /// the time any instance is built.
        /// </summary>
        IEnumLocalization<CredentialsType> enumLocalization = (
            localization.GetEnumLocalization<CredentialsType>()
        );

        public override string ToString()
        {
            return Header;
        }
    }

    public class CredentialsTypeToListConverter : IValueConverter
    {
        private static readonly ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            var bulkValue = value as BulkValue<Credentials, CredentialsType?>;
            var result = new List<CredentialTypeContainer>();
            // Boxing each member as a nullable lets real types and the null entry share the
            // container's constructor.
            Enum.GetValues(typeof(CredentialsType)).Cast<CredentialsType?>().ToList().ForEach(i => result.Add(new CredentialTypeContainer(i)));

            var retVal = bulkValue.Value;
            // A null Value is placed at index 0, so the "<None>" entry heads the list.
            if (!retVal.HasValue)
                result.Insert(0, new CredentialTypeContainer(null));
            return result;
                    }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IEnumLocalization<CredentialsType> enumLocalization = (
                localization.GetEnumLocalization<CredentialsType>()
            );
            // value.ToString() yields the container's Header, which LocalizedStringToValue turns
            // back into the enum. The null-type container is excluded because its "<None>" header
            // is not a localized enum name.
            if (value != null && !(value is CredentialTypeContainer && ((CredentialTypeContainer)value).CredentialsType == null))
            {
                return enumLocalization.LocalizedStringToValue(value.ToString());
            }

            return null;
        }
    }
}
