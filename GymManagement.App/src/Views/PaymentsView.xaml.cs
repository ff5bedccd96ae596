/*
 * Code-behind for the payments view, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace GymManagement.App.Views;

public partial class PaymentsView : UserControl
{
    public PaymentsView()
    {
        InitializeComponent();
    }

}
