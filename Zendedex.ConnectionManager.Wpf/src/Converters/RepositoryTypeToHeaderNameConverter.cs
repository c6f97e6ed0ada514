using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using System;
using System.Globalization;
using System.Windows.Data;
using MvvmCross;
using MvvmCross.Localization;
using MvvmCross.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Repository type to header name
    /// </summary>
    public class RepositoryTypeToHeaderNameConverter : IValueConverter
    {
        /// <summary>
        /// Get header name
        /// </summary>
        /// <param name="value"><see cref="RepositoryViewModel"/></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			// A new binder is built on every call, with fixed MvvmCross namespace and type names.
			IMvxLanguageBinder langServ = new MvxLanguageBinder("MvvmCross.Localization", "MvxLanguageServiceExtensions");

			// Any value that is not a RepositoryViewModel, null included, gets the local database
			// text.
			var headerName = langServ.GetText("AddLocalDatabase");
            

            if (value is RepositoryViewModel repositoryViewModel)
            {
                if (repositoryViewModel.IsLocalRepository)
                {
                    headerName = langServ.GetText("AddLocalDatabase");
                }
                else
                {
                    headerName = langServ.GetText("AddSecretServerDatabase");
                }
            }
            return headerName;
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
