/*
 * A WPF user control that embeds another window, given by its handle, through a WinForms helper
 * and keeps its own size matched to its parent panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Zendedex.ConnectionManager.WinForms;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{

    /// <summary>
    /// Interaction logic for ExternalAppComponent.xaml
    /// </summary>
    public partial class ExternalAppControl : UserControl
    {
      
        public ExternalAppControl()
        {
            InitializeComponent();
        }

       public IntPtr SetAsChildOfWindow(IntPtr handle, double width, double heigth)
        {
            this.Width = width;
            this.Height = heigth;
            // Sizes this control first, then passes the handle and the same size to
            // ExternalWinFormControl.SetChildWindow and returns its result.
            return  ExternalWinFormControl.SetChildWindow(handle,  width, heigth);
        }

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            // On every layout pass the control copies its parent's actual size; the parent must be
            // a Panel.
            this.Width = (this.Parent as Panel).ActualWidth;
            this.Height = (this.Parent as Panel).ActualHeight;
        }
    }
}
