using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for BreadcrumbsControl.xaml
    /// </summary>
    public partial class BreadcrumbsControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Assumes DataContext is an ExplorerViewModel by the time the control loads; the view
        /// model is cached here for the PropertyChanged subscription.
        /// </summary>
        private ExplorerViewModel explorerViewModel;
        /// <summary>
        /// Throttles folding: a call folds only when this is unset or holds a time more than
        /// 800 ms old, and every pass restamps it.
        /// </summary>
        private DateTime? lastChanged;

        /// <summary>
        /// Replaced wholesale rather than edited, so each replacement must raise OnPropertyChanged
        /// for bindings to see the new instance.
        /// </summary>
        public MvvmCross.ViewModels.MvxObservableCollection<MvvmCross.ViewModels.MvxViewModel> FilteredParentFolders { get; set; }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public BreadcrumbsControl()
        {
            InitializeComponent();
            FilteredParentFolders = new MvxObservableCollection<MvxViewModel>();
        }

        /// <summary>
        /// Subscribes to size events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // BreadcrumbsHidden changes size when the folder contents change, so the crumbs are
            // rebuilt then as well as on resize.
            BreadcrumbsHidden.SizeChanged -= BreadcrumbsHidden_SizeChanged;
            BreadcrumbsHidden.SizeChanged+= BreadcrumbsHidden_SizeChanged;
            explorerViewModel = this.DataContext as ExplorerViewModel;
            explorerViewModel.PropertyChanged -= ExplorerViewModel_PropertyChanged;
            explorerViewModel.PropertyChanged += ExplorerViewModel_PropertyChanged;
        }

        /// <summary>
        /// When the hidden items SizeChanged - that indicates that there has been a change to folder 
        /// contents - and UpdateBreadcrumb allows the updated folder contents to be displayed correctly at, be it 
        /// the back-facing DisplayCrumbs or the front-facing HideCrumbs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BreadcrumbsHidden_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateBreadcrumbs();
        }

        /// <summary>
        /// Updates breadcrumbs after when the list of parent folders is not null, and they number more than 0
        /// </summary>

        private void UpdateBreadcrumbs()
        {
            if (this.DataContext is ExplorerViewModel)
            {
                if ((this.DataContext as ExplorerViewModel).FolderParents != null)
                {
                    if ((this.DataContext as ExplorerViewModel).FolderParents.Count > 0)
                    {
                        // Copies FolderParents so the folding below never edits the view model's
                        // own list.
                        FilteredParentFolders = new MvxObservableCollection<MvxViewModel>(new List<MvxViewModel>((this.DataContext as ExplorerViewModel).FolderParents));
                        OnPropertyChanged("FilteredParentFolders");
                        // Measure plus UpdateLayout refresh DesiredSize for the new items before
                        // the overflow test below reads it.
                        Breadcrumbs.Measure(new System.Windows.Size(ActualWidth, ActualHeight));
                        this.UpdateLayout();
                        if (this.ActualWidth - Breadcrumbs.DesiredSize.Width < 3)
                        {
                            int folderLevel = 1;
                            explorerViewModel = this.DataContext as ExplorerViewModel;
                            if (explorerViewModel.FolderParents.Count > 0)
                            {
                                // The first folder always stays as the first crumb.
                                var sampleFolder = explorerViewModel.FolderParents[0];
                                bool canFold = !lastChanged.HasValue
                                    || ((DateTime.Now - lastChanged.Value).TotalMilliseconds) > 800;
                                if (canFold)
                                    lastChanged = DateTime.Now;
                                while (this.ActualWidth - Breadcrumbs.DesiredSize.Width < 3
                                    && canFold
                                    && folderLevel < explorerViewModel.FolderParents.Count)
                                {
                                    // Restamping makes the 800 ms test fail for calls raised by
                                    // layout during this folding.
                                    lastChanged = DateTime.Now;
                                    List<MvxViewModel> myObservableCollection = new List<MvxViewModel> { sampleFolder };
                                    int visibleCount = 0;
                                    FolderViewModel tempFolder = new FolderViewModel();
                                    tempFolder.FullPath = string.Empty;
                                    // Folds FolderParents[1..folderLevel] into one crumb. With
                                    // parents Home, A, B, C, D and folderLevel 2 the bar becomes
                                    // Home, "..." (FullPath "A\B\", Id and RepositoryId of B), C,
                                    // D.
                                    for (var i = 1; i <= folderLevel && i < explorerViewModel.FolderParents.Count; i++)
                                    {
                                        tempFolder.FullPath += (explorerViewModel.FolderParents[i] as FolderViewModel).Name + "\\";
                                        tempFolder.RepositoryId = (explorerViewModel.FolderParents[i] as FolderViewModel).RepositoryId;
                                        tempFolder.Id = (explorerViewModel.FolderParents[i] as FolderViewModel).Id;
                                        tempFolder.Name = "...";
                                        visibleCount = i;
                                    }
                                    // With a single parent the loop adds nothing, and "..." keeps
                                    // an empty FullPath and default ids.
                                    myObservableCollection.Add(tempFolder);
                                    var f = visibleCount + 1;
                                    for (int i = f; i < explorerViewModel.FolderParents.Count; i++)
                                    {
                                        FolderViewModel hiddenFolder = new FolderViewModel();
                                        hiddenFolder.Name = (explorerViewModel.FolderParents[i] as FolderViewModel).Name;
                                        // Unfolded crumbs are fresh copies whose FullPath is only
                                        // the folder's own Name.
                                        hiddenFolder.FullPath = (explorerViewModel.FolderParents[i] as FolderViewModel).Name;
                                        hiddenFolder.Id = (explorerViewModel.FolderParents[i] as FolderViewModel).Id;
                                        hiddenFolder.RepositoryId = (explorerViewModel.FolderParents[i] as FolderViewModel).RepositoryId;
                                        myObservableCollection.Add(hiddenFolder);
                                    }
                                    folderLevel++;
                                    FilteredParentFolders = new MvxObservableCollection<MvxViewModel>(myObservableCollection);
                                    OnPropertyChanged("FilteredParentFolders");
                                    this.UpdateLayout();
                                }
                            }
                        }
                        // Taken only when FolderParents has items, so an empty list reaches the
                        // Clear below.
                        return;
                    }
                }
            }
            // Clears in place, so no change notification is needed for the same instance.
            FilteredParentFolders.Clear();
        }

        /// <summary>
        /// Listens for a change to FolderParents - which represent the folders 
        /// appearing to the right of the cartesian 'Home' folder and calls UpdateBreadcrumbs to 
        /// display them appropriately
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExplorerViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            // Only a FolderParents change triggers a rebuild; other view model properties are
            // ignored.
            if (e.PropertyName == "FolderParents")
            {
                UpdateBreadcrumbs();
            }

        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Updates breadcrumbs when the control is resized
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            UpdateBreadcrumbs();
        }
    }
}
