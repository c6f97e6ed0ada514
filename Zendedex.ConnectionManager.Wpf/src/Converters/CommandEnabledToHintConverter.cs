/*
 * Turns a bound command into a localized status hint. The converter parameter picks which dialog
 * action the hint describes, and the command's CanExecute result picks between that action's ready
 * text and the shared unable text. Every text is read from the "Status" section of one
 * localization service. A parameter matching none of the cases, including null, yields an empty
 * string.
 */
using System;
using System.Globalization;
using Zendedex.ConnectionManager.Core.Localization;
using System.Windows.Data;
using MvvmCross.Commands;
using MvvmCross;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class CommandEnabledToHintConverter : IValueConverter
    {
        public CommandEnabledToHintConverter()
        {
        }

        /// <summary>
        /// Resolved once, when the class is first used, so an ILocalization singleton must already
        /// be registered in the MvvmCross IoC container by then.
        /// </summary>
        private static readonly ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var param = parameter as string;
            var canExec = (value as IMvxCommand)?.CanExecute();
            var response = string.Empty;
            switch (param)
            {
                case Dialogs.LOCATION:
                    response = canExec.Value ? localization.GetText("Status", Dialogs.WHERE_TO_HINT) : localization.GetText("Status", Dialogs.UNABLE_TO);
                    break;
                case Dialogs.SAVE:
                    response = canExec.Value ? localization.GetText("Status", Dialogs.READY_TO_SAVE) : localization.GetText("Status", Dialogs.UNABLE_TO);
                    break;
                case Dialogs.ADD:
                    response = canExec.Value ? localization.GetText("Status", Dialogs.READY_TO_ADD) : localization.GetText("Status", Dialogs.UNABLE_TO);
                    break;
                case Dialogs.SEND:
                    response = canExec.Value ? localization.GetText("Status", Dialogs.READY_TO_SEND) : localization.GetText("Status", Dialogs.UNABLE_TO);
                    break;
                case Dialogs.CONNECT:
                    response = canExec.Value ? localization.GetText("Status", Dialogs.READY_TO_LAUNCH) : localization.GetText("Status", Dialogs.UNABLE_TO);
                    break;
                default:
                    break;
            }
            return response;
        }

        /// <summary>
        /// Hints are one-way, so the value is passed back unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
