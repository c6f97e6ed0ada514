using System;
using System.Windows.Interop;
using MvvmCross.Platforms.Wpf.Views;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Base of the modal dialog windows. A dialog's view model gives the caller its answer and closes
    /// the window through navigation; when the user closes the window itself (title bar, Alt+F4),
    /// the close is handed to the view model's CloseDialogCommand instead, so the caller still gets
    /// an answer.
    /// </summary>
    public class DialogViewBase : MvxWindow
    {
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;

        public DialogViewBase()
        {
            SourceInitialized += DialogViewBase_SourceInitialized;
        }

        private void DialogViewBase_SourceInitialized(object sender, EventArgs e)
        {
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND && (wParam.ToInt32() & 0xFFF0) == SC_CLOSE && DataContext is ICloseDialog dialog)
            {
                handled = true;
                dialog.CloseDialogCommand.Execute(null);
            }

            return IntPtr.Zero;
        }
    }
}
