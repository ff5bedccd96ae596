using System.Windows.Controls;

namespace GymManagement.App.Views;

public partial class MemberWorkspaceRenewView : UserControl
{
    public MemberWorkspaceRenewView()
    {
        // Loads the layout from the XAML.
        InitializeComponent();
    }
}
