/*
 * Creates the form's Save and Cancel commands on first use. Cancel only runs the view's close
 * callback, if one is set, and saves nothing.
 */
using GymManagement.App.Commands;

namespace GymManagement.App.ViewModels
{
    public partial class MemberFormViewModel
    {
        private RelayCommand? _saveCommand;
        private RelayCommand? _cancelCommand;

        public RelayCommand SaveCommand => _saveCommand ??= new RelayCommand(_ => Save());
        public RelayCommand CancelCommand => _cancelCommand ??= new RelayCommand(_ => CloseAction?.Invoke());
    }
}
