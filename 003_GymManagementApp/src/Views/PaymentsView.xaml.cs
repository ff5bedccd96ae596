using System.Windows.Controls;
using GymManagement.App.ViewModels;

namespace GymManagement.App.Views;

public partial class PaymentsView : UserControl
{
    public PaymentsView()
    {
        // Builds the XAML tree; PaymentSearchBox is null until this call returns.
        InitializeComponent();
    }

}
