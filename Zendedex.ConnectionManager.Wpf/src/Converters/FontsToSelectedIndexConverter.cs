using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Font to index converter
    /// </summary>
    public class FontsToSelectedIndexConverter :
       IValueConverter
    {
	    /// <summary>
	    /// Convert a font to a selected index value
	    /// </summary>
	    /// <param name="value"></param>
	    /// <param name="targetType"></param>
	    /// <param name="parameter"></param>
	    /// <param name="culture"></param>
	    /// <returns></returns>
	    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	    {
			// A parameter that is not a string counts as absent, and the font name list is
			// returned.
			string paramString = parameter as string;

			// In this mode the bound collection is filled in place and returned. Each call appends
			// every family again, so repeated calls add duplicates.
			if (paramString != null && paramString.Contains("SelectedItem"))
			{
				// If the bound value is not an MvxObservableCollection of StringContainer,
				// fontFamily is null and the Add inside the loop throws.
				var fontFamily = value as MvxObservableCollection<StringContainer>;

				FontFamily.Families.ToList().ForEach(f =>
				{
					if (!String.IsNullOrWhiteSpace(f.Name))
					{
						fontFamily.Add(new StringContainer(f.Name));
					}
				});

				return fontFamily;
			}

			// Blank family names are dropped. Indexes therefore count only named fonts, and the
			// SelectedIndex branch depends on that.
			var fonts = new List<string>();
		    foreach (System.Drawing.FontFamily fontFamily in FontFamily.Families)
		    {
				if (!String.IsNullOrWhiteSpace(fontFamily.Name))
				{
					fonts.Add(fontFamily.Name);
				}
			}

		    if (paramString != null)
		    {
				if (paramString == "SelectedIndex")
				{
					int selIndex = 0;

					selIndex = fonts.IndexOf("Arial");
					// IndexOf gives -1 when Arial is missing. The check also maps index 0 to 0, so
					// the first font is the fallback in both cases.
					if (selIndex > 0)
					{
						return selIndex;
					}

					return 0;
				}
			}

		    return fonts;
	    }

	    /// <summary>
	    /// Not Implemented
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
