/*
 * Code-behind for a profile view that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace GymManagement.App.Views;

public partial class MemberWorkspaceProfileView : UserControl
{
    public MemberWorkspaceProfileView()
    {
        InitializeComponent();
    }
}
