/*
 * Shows a text value with a copy button that appears on hover. Clicking the button puts the
 * displayed text on the clipboard.
 */
using MvvmCross.Logging;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MvvmCross;
using System.Windows.Interop;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
	public partial class TextBlockCopyToClipboard : UserControl
	{
		private IMvxLog log;

		public TextBlockCopyToClipboard()
		{
			InitializeComponent();

			// Only the inner root gets this control as its DataContext. The XAML inside can then
			// bind to the control's own properties, while the control keeps the DataContext it
			// inherits, so outside bindings still resolve.
			LayoutRoot.DataContext = this;

			// The log provider must already be registered in the MvvmCross container when the
			// control is built. Otherwise creating the control fails.
			var loggerProvider = Mvx.IoCProvider.GetSingleton<IMvxLogProvider>();
			log = loggerProvider.GetLogFor<TextBlockCopyToClipboard>();
		}

		public static readonly DependencyProperty MaxWidthTextProperty = DependencyProperty.Register(nameof(MaxWidthText), typeof(double), typeof(TextBlockCopyToClipboard), new PropertyMetadata(0.0));
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(string), typeof(TextBlockCopyToClipboard), new PropertyMetadata(""));
		public static readonly DependencyProperty AutomationIdProperty = DependencyProperty.Register(nameof(AutomationId), typeof(string), typeof(TextBlockCopyToClipboard), new PropertyMetadata(""));

		public double MaxWidthText
		{
			get => (double)GetValue(MaxWidthTextProperty);
			set => SetValue(MaxWidthTextProperty, value);
		}

		public string Value
		{
			get => (string)GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}

		public string AutomationId
		{
			get => (string)GetValue(AutomationIdProperty);
			set => SetValue(AutomationIdProperty, value);
		}

		private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
		{
			btnCopy.Visibility = System.Windows.Visibility.Visible;
		}

		private void LayoutRoot_MouseLeave(object sender, MouseEventArgs e)
		{
			// Hidden, unlike Collapsed, keeps the button's space in the layout, so the text does
			// not move when the mouse enters or leaves.
			btnCopy.Visibility = System.Windows.Visibility.Hidden;
		}

		private void btnCopyToClipboard_Click(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// This copies the text block's text and not Value. Clipboard errors, such as the
				// clipboard being held by another process, are logged and never rethrown.
				System.Windows.Clipboard.SetDataObject(tbValue.Text);
			}
			catch (Exception ex)
			{
				log.Error(ex.Message);
			}
			// Marking the click as handled stops it from bubbling to parent elements.
			e.Handled = true;
		}
	}
}
