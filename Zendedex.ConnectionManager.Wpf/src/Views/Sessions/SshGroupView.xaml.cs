/*
 * Code-behind for a view that types commands into a group of SSH sessions through
 * SshGroupViewModel. Text in tbCommands is split on carriage returns and sent as a string array
 * through ExecuteCommandsCommand, while the control-key buttons send a ConsoleKey and its control
 * character through SendConsoleKeyCommand. Every text change redraws tbPlaceholder so it shows one
 * prompt per line. DetachSessionControl stores the window and FocusSessionControl uses and clears
 * it, so focus is only restored after a detach. The rename button raises OnTitleChanhed with
 * tbName's text and is enabled only while that text is not blank and differs from the view model's
 * Text.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Linq.Expressions;
using System.Linq;
using Zendedex.ConnectionManager.Wpf.Attributes;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.Models;
using MvvmCross.Platforms.Wpf.Views;
using System.Windows.Controls;

namespace Zendedex.ConnectionManager.Wpf.Views.Sessions
{
    [TabPresentation(TabControl = "AppTabs", ShowInMainWindow = true, OpenNewTab = false)]
    public partial class SshGroupView : MvxWpfView, IMvxSessionView
    {
        /// <summary>
        /// Prompt drawn in tbPlaceholder once for each line of input.
        /// </summary>
        const string prompt = "#>";

        /// <summary>
        /// Set by DetachSessionControl, then read and reset to null by FocusSessionControl.
        /// </summary>
        Window previousParentWindow;
        readonly ViewToModelCommand<SshGroupView, SshGroupViewModel, string[]> sendToAllCommand;
        readonly ViewToModelCommand<SshGroupView, SshGroupViewModel, (ConsoleKey key, string consoleText)> sendToAllConsoleKey;
        /// <summary>
        /// Raised by btnRename_Click with the text from tbName.
        /// </summary>
        public EventHandler<string> OnTitleChanhed;

        public SshGroupView()
        {
            InitializeComponent();
            // Each lambda picks the SshGroupViewModel command that Execute calls, one for command
            // lines and one for control keys.
            sendToAllCommand = new ViewToModelCommand<SshGroupView, SshGroupViewModel, string[]>(this, m => m.ExecuteCommandsCommand);
            sendToAllConsoleKey = new ViewToModelCommand<SshGroupView, SshGroupViewModel, (ConsoleKey key, string consoleText)>(this, m => m.SendConsoleKeyCommand);
        }

        #region Session Control Interface Implementation
        /// <summary>
        /// Remembers the parent window so focus can be restored later
        /// </summary>
        public void DetachSessionControl()
        {
            // Window.GetWindow returns null when the view is not hosted in a window, and
            // FocusSessionControl then does nothing.
            previousParentWindow = Window.GetWindow(this);
            
        }

        /// <summary>
        /// Restores focus back to the current session
        /// </summary>
        public void FocusSessionControl()
        {
            if (null != previousParentWindow)
            {
                // Focus goes to the stored window itself, not to tbCommands.
                Keyboard.Focus(previousParentWindow as IInputElement);
                previousParentWindow = null;
            }
        }
        #endregion Session Control Interface Implementation

        #region Control Events

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only input is never sent.
            if (!string.IsNullOrWhiteSpace(tbCommands.Text))
            {
                SendComand();
            }
        }

        private void tbCommands_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Return adds a line instead of sending. The "\r" goes at the end of the text
            // wherever the caret is, and marking the key handled stops the TextBox inserting its
            // own break.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Keyboard.IsKeyDown(Key.Return))
                {
                    tbCommands.Text = $"{tbCommands.Text}\r";
                    tbCommands.CaretIndex = tbCommands.Text.Length;
                    e.Handled = true;
                }
            }

            else if (Keyboard.IsKeyDown(Key.Return))
            {
                // A plain Return sends non-blank text. It is marked handled in both branches, so
                // blank input is swallowed rather than gaining a line break.
                if (!string.IsNullOrWhiteSpace(tbCommands.Text))
                {
                    SendComand();
                    e.Handled = true;
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        private void UpdatePrompt()
        {
            tbPlaceholder.Text = prompt;
            string[] newLine = {"\r"};
            // For example, "ls\rpwd" splits into 2 parts, so the loop adds one "\r#>" and gives
            // "#>\r#>". A trailing "\r" also counts, so "ls\r" gets two prompts.
            int count = tbCommands.Text.Split(newLine, StringSplitOptions.None).Count();
            if (count > 1)
            {
                for (int i = 0; i < count - 1; i++)
                {
                    tbPlaceholder.Text = tbPlaceholder.Text + $"\r{prompt}";
                }
            }
        }

        private void SendComand()
        {
            // Uses the same '\r' split as UpdatePrompt. "ls\rpwd" sends ["ls", "pwd"], and a
            // trailing "\r" adds an empty last element.
            sendToAllCommand.Execute(tbCommands.Text.Split('\r'));
            tbCommands.Text = string.Empty;
            tbCommands.CaretIndex = 0;
            tbCommands.ScrollToHome();
            tbPlaceholder.Text = prompt;
        }

        private void rbActiveSessions_Click(object sender, RoutedEventArgs e)
        {
            // The two buttons are kept mutually exclusive by hand, and Handled stops the click
            // from routing further.
            rbActiveSessions.IsChecked = true;
            rbShortImage.IsChecked = false;
            e.Handled = true;
        }

        private void rbShortImage_Click(object sender, RoutedEventArgs e)
        {
            rbActiveSessions.IsChecked = false;
            rbShortImage.IsChecked = true;
            e.Handled = true;
        }

        private void tbCommands_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdatePrompt();
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            OnTitleChanhed(this, tbName.Text);
        }

        private void tbName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rename stays disabled while the name is blank or matches the view model's current
            // Text.
            if (tbName.Text == (DataContext as SshGroupViewModel).Text || string.IsNullOrWhiteSpace(tbName.Text))
            {
                btnRename.IsEnabled = false;
                return;

            }
            btnRename.IsEnabled = true;
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Discards the input without sending it. The TextChanged that follows resets the
            // placeholder to a single prompt.
            tbCommands.Text = string.Empty;
            tbCommands.CaretIndex = 0;
            tbCommands.ScrollToHome();
        }

        private void btnCtrlC_Click(object sender, RoutedEventArgs e)
        {
            // Each Ctrl button sends its ConsoleKey with the matching ASCII control character,
            // here ETX for Ctrl+C.
            sendToAllConsoleKey.Execute((ConsoleKey.C, "\x03"));
        }

        private void btnCtrlZ_Click(object sender, RoutedEventArgs e)
        {
            sendToAllConsoleKey.Execute((ConsoleKey.Z, "\x1A"));
        }

        private void btnCtrlD_Click(object sender, RoutedEventArgs e)
        {
            sendToAllConsoleKey.Execute((ConsoleKey.D, "\x04"));
        }

        private void btnCtrlL_Click(object sender, RoutedEventArgs e)
        {
            sendToAllConsoleKey.Execute((ConsoleKey.L, "\x0C"));

        }
        #endregion Control Events
    }
}
