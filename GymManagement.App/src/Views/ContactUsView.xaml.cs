/*
 * User control for the contact page; it only loads its markup.
 */
using System.Windows.Controls;

namespace GymManagement.App.Views;

public partial class ContactUsView : UserControl
{
    public ContactUsView()
    {
        InitializeComponent();
    }
}
