/*
 * Modal confirmation for deleting a member: the member's name goes into the title, and the choice
 * is reported through DialogResult, true for Delete and false for Cancel, which ShowDialog returns
 * to the caller.
 */
using System.Windows;

namespace GymManagement.App.Views;

public partial class DeleteMemberConfirmDialogView : Window
{
    public DeleteMemberConfirmDialogView(string memberName)
    {
        InitializeComponent();
        TitleText.Text = $"Delete '{memberName}'?";
        DescriptionText.Text = "This will permanently remove the member record. This action cannot be undone.";
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }
}
