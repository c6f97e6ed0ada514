/*
 * Represents one selectable secret template by id and name, with a checked flag for selection
 * lists; each setter stores the value and raises a change notification for its property.
 */
namespace Zendedex.ConnectionManager.Core.ViewModels.Navigation
{
    using MvvmCross.ViewModels;

    public class SecretTemplateViewModel : MvxViewModel
    {
        private bool _isChecked;
        private string _name;
        private string _id;

        public SecretTemplateViewModel() { }

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // There is no equality check, so assigning the same value still notifies bound
                // views.
                _isChecked = value;
                RaisePropertyChanged(() => IsChecked);
            }
        }

        public string Name
        {
            get => _name;
            set {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }
        public string Id
        {
            get => _id;
            set
            {
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }
    }
}
