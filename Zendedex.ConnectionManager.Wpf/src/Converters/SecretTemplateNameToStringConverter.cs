using Zendedex.ConnectionManager.Common.Models;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Converter for secret template name
    /// </summary>
    public class SecretTemplateNameToStringConverter :
        IValueConverter
    {

        /// <summary>
        /// Gets the type of the secret template 
        /// </summary>
        /// <param name="value"><see cref="SecretServerSecret"/></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var tempValue = string.Empty;

			// Any value that is not a SecretServerSecret, or a blank template name, yields an
			// empty string.
			if (value is SecretServerSecret secret)
			{
				if (!String.IsNullOrWhiteSpace(secret.TempleteName))
				{
					tempValue = secret.TempleteName;
				}
			}

            return tempValue;
        }

        /// <summary>
        /// Not used
        /// </summary>
        /// <param name="value"> Visability </param>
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
