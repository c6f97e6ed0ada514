/*
 * Represents one node in a tree of named values; a node marked as a category can hold child nodes
 * of the same type, and each setter notifies bound views.
 */
using MvvmCross.ViewModels;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class CategorizedValueViewModel: MvxViewModel
    {
        private string _name;
        /// <summary>
        /// Null until assigned, as the constructor leaves it unset.
        /// </summary>
        private MvxObservableCollection<CategorizedValueViewModel> _childValues;
        private bool _isCategory;

        public CategorizedValueViewModel()
        {
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                this.RaisePropertyChanged(() => Name);
            }
        }

        public bool IsCategory
        {
            get => _isCategory;
            set
            {
                _isCategory = value;
                this.RaisePropertyChanged(() => IsCategory);
            }
        }

        public MvxObservableCollection<CategorizedValueViewModel> ChildValues
        {
            get => _childValues;
            set
            {
                // Only replacing the whole collection triggers this notice; added or removed
                // children are announced by the collection itself.
                _childValues = value;
                this.RaisePropertyChanged(() => ChildValues);
            }
        }
    }
}
