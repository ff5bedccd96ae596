using GymManagement.App.ViewModels;
using System.Windows;

namespace GymManagement.App.Views
{
    public partial class MemberProfileView : Window
    {
        public MemberProfileView(MemberProfileViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;

            // This lets the view model close its own window without holding a reference to it.
            vm.CloseAction = Close;
        }
    }
}
