/*
 * Pairs each TextBox with the PasswordBox at the same vertical offset inside this control.
 * Non-blank text is copied into that PasswordBox when the TextBox loads or its text changes, and a
 * button press copies the paired password to the clipboard. Pairing relies only on layout
 * position, found by walking the visual tree, so each pair must sit on exactly the same row.
 */
using MvvmCross;
using MvvmCross.Logging;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    public partial class SecretConnectionPropertiesControl : UserControl
    {
        private IMvxLog log;

        public SecretConnectionPropertiesControl()
        {
            this.InitializeComponent();
            // Needs an IMvxLogProvider already registered in the MvvmCross container when the
            // control is constructed.
            var logProvider = Mvx.IoCProvider.GetSingleton<IMvxLogProvider>();
            this.log = logProvider.GetLogFor<SecretConnectionPropertiesControl>();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;

            // Blank or whitespace text is not copied, so clearing the TextBox leaves the
            // PasswordBox holding its last value.
            if (textBox != null && !string.IsNullOrWhiteSpace(textBox.Text))
            {
                this.UpdatePassword(textBox);
            }
        }

        /// <summary>
        /// Pushes any text already present when the TextBox first appears into its PasswordBox.
        /// </summary>
        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;

            if (textBox != null && !string.IsNullOrWhiteSpace(textBox.Text))
            {
                this.UpdatePassword(textBox);
            }
        }

        /// <summary>
        /// Lazy depth-first walk that yields every descendant of type T in tree order, including
        /// matches nested inside other matches; depObj itself is never yielded.
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in this.FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        private void UpdatePassword(TextBox tb)
        {
            foreach (PasswordBox passwordBox in this.FindVisualChildren<PasswordBox>(this))
            {
                Point location = passwordBox.TransformToAncestor(this).Transform(new Point(0, 0));
                Point textboxLocation = tb.TransformToAncestor(this).Transform(new Point(0, 0));
                // Exact floating-point comparison of the top edges, so a pair offset by any
                // fraction of a pixel is not linked.
                if (textboxLocation.Y == location.Y)
                {
                    passwordBox.Password = tb.Text;
                }
            }
        }

        private void btnCopyToClipboard_Click(object sender, MouseButtonEventArgs e)
        {
            Button button = sender as Button;
            Point locationButton = button.TransformToAncestor(this).Transform(new Point(0, 0));
            foreach (var passwordBox in this.FindVisualChildren<PasswordBox>(this))
            {
                Point location = passwordBox.TransformToAncestor(this).Transform(new Point(0, 0));
                if (locationButton.Y == location.Y)
                {
                    try
                    {
                        // Clipboard failures are logged and swallowed so the click does not throw.
                        Clipboard.SetDataObject(passwordBox.Password);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.Message);
                    }
                }
            }

            // Marks the mouse event handled so it does not route further.
            e.Handled = true;
        }
    }
}
