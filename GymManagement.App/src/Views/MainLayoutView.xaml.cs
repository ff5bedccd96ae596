/*
 * User control for the main layout; it only loads its markup.
 */
using System.Windows.Controls;

namespace GymManagement.App.Views;

public partial class MainLayoutView : UserControl
{
    public MainLayoutView()
    {
        InitializeComponent();
    }
}
