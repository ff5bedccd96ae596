/*
 * Limits the phone text box to at most ten digits for typed and pasted input. It rejects any
 * non-digit input, then predicts the text as it would be after the edit replaces the current
 * selection. The view model gets the window's Close as a callback so it can end the form itself.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GymManagement.App.ViewModels;

namespace GymManagement.App.Views;

public partial class MemberFormView : Window
{
    /// <summary>
    /// One matching run anywhere rejects the whole input, not just the offending characters.
    /// </summary>
    private static readonly Regex NonDigitRegex = new("[^0-9]+", RegexOptions.Compiled);

    public MemberFormView(MemberFormViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
        vm.CloseAction = Close;
    }

    private void PhoneTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (sender is not TextBox textBox)
            return;

        if (NonDigitRegex.IsMatch(e.Text))
        {
            e.Handled = true;
            return;
        }

        var nextText = BuildNextTextValue(textBox, e.Text);
        // Example: "123456789" with no selection plus a typed "0" gives 10 characters and is
        // allowed; one more digit gives 11 and is blocked.
        e.Handled = nextText.Length > 10;
    }

    private void PhoneTextBox_OnPasting(object sender, DataObjectPastingEventArgs e)
    {
        if (sender is not TextBox textBox)
            return;

        // Non-text clipboard data is refused outright.
        if (!e.DataObject.GetDataPresent(DataFormats.Text))
        {
            e.CancelCommand();
            return;
        }

        // A missing string becomes empty, which passes the digit check and the length check
        // unchanged.
        var pasted = e.DataObject.GetData(DataFormats.Text) as string ?? string.Empty;
        if (NonDigitRegex.IsMatch(pasted))
        {
            e.CancelCommand();
            return;
        }

        var nextText = BuildNextTextValue(textBox, pasted);
        if (nextText.Length > 10)
            e.CancelCommand();
    }

    /// <summary>
    /// Removes the selected span, then inserts at its start, as the TextBox does when typing over a
    /// selection; with no selection it is a plain insert at the caret.
    /// </summary>
    private static string BuildNextTextValue(TextBox textBox, string input)
    {
        var existingText = textBox.Text ?? string.Empty;
        return existingText
            .Remove(textBox.SelectionStart, textBox.SelectionLength)
            .Insert(textBox.SelectionStart, input);
    }
}
