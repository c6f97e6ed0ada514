/*
 * Code-behind for a modal window that lists this machine's drives with check boxes. The
 * constructor reads the drive names. On the first layout pass that has a
 * LocalDrivesDialogViewModel in DataContext, the window gives that list to the view model. It
 * fills the list box and checks the boxes of the drives the view model already shares, or every
 * box when SharedDrives is null. A loaded flag keeps this setup to a single run.
 */
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Wpf.Utills;
using System.Linq;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using System.Collections.Generic;
using System.Windows.Controls;
using System.IO;
using System;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(LocalDrivesDialogView), Modal = true)]
    public partial class LocalDrivesDialogView
    {
        #region ctor

        public LocalDrivesDialogView()
        {
            InitializeComponent();
            // Holds DriveInfo names such as "C:\", in the order DriveInfo.GetDrives returns them.
            systemDrives = new List<string>();
            foreach (var drive in DriveInfo.GetDrives())
            {
                systemDrives.Add(drive.Name ?? string.Empty);
            }
        }

        #endregion

        #region events

        private void DialogViewBase_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires on every layout pass. Without this flag, the check boxes would
            // be reset each time.
            if (loaded)
            {
                return;
            }

            // The flag stays false until the view model is present, so setup waits for a later
            // pass instead of being lost.
            if (!(DataContext is LocalDrivesDialogViewModel vm))
            {
                return;
            }

            localDrivesDialogViewModel = vm;
            localDrivesDialogViewModel.Drives = systemDrives;

            if (localDrivesDialogViewModel.SharedDrives?.Count > 0)
            {
                // Only shared drives present on this machine are checked. For example, with system
                // drives C:\ and D:\ and shared drives D:\ and E:\, only D:\ is checked. The match
                // uses exact string comparison.
                var selected =
                    localDrivesDialogViewModel.SharedDrives
                        .ToList().Intersect(systemDrives).ToList();

                ListBoxDrives.ItemsSource = systemDrives;
                // UpdateLayout generates the item containers now, so ContainerFromItem can return
                // them in the loop below.
                ListBoxDrives.UpdateLayout();

                foreach (var item in ListBoxDrives.Items)
                {
                    if (!selected.Contains(item))
                    {
                        continue;
                    }

                    if (!(ListBoxDrives.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem myListBoxItem))
                    {
                        continue;
                    }

                    // The CheckBox comes from the item template, so it is found by searching the
                    // container's visual tree.
                    var checkBox = WpfUtils.FindVisualChild<CheckBox>(myListBoxItem);

                    if (checkBox != null)
                    {
                        checkBox.IsChecked = true;
                    }
                }
            }
            else
            {
                ListBoxDrives.ItemsSource = systemDrives;
                ListBoxDrives.UpdateLayout();

                // A null SharedDrives checks every drive. An empty list reaches this branch too
                // but leaves all boxes unchecked.
                if (localDrivesDialogViewModel.SharedDrives == null)
                {
                    foreach (var item in ListBoxDrives.Items)
                    {
                        if (!(ListBoxDrives.ItemContainerGenerator.ContainerFromItem(item) is ListBoxItem myListBoxItem))
                        {
                            continue;
                        }

                        var checkBox = WpfUtils.FindVisualChild<CheckBox>(myListBoxItem);
                        if (checkBox != null)
                        {
                            checkBox.IsChecked = true;
                        }
                    }
                }
            }

            localDrivesDialogViewModel.Drives = systemDrives;
            loaded = true;
        }
        #endregion
        #region private

        private bool loaded;
        private LocalDrivesDialogViewModel localDrivesDialogViewModel;
        private List<string> systemDrives;
        #endregion
    }
}
