/*
 * Only loads the view's XAML; it has no code-behind logic.
 */
using System.Windows.Controls;

namespace GymManagement.App.Views;

public partial class WhatsAppView : UserControl
{
    public WhatsAppView()
    {
        InitializeComponent();
    }
}
