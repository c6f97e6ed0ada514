/*
 * Plain splash window whose constructor only loads its XAML.
 */
using System.Windows;
using MvvmCross;
using Zendedex.ConnectionManager.Core.Constants;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }
    }
}
