/*
 * Limits a phone text box to ten digits, checking both typed and pasted text. Each handler rejects
 * input that contains any non-digit. It then builds the text that would result from replacing the
 * current selection, and rejects the input if that text is longer than ten characters.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GymManagement.App.Views;

public partial class MemberWorkspaceAddView : UserControl
{
    private static readonly Regex NonDigitRegex = new("[^0-9]+", RegexOptions.Compiled);

    public MemberWorkspaceAddView()
    {
        InitializeComponent();
    }

    private void PhoneTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        if (NonDigitRegex.IsMatch(e.Text))
        {
            e.Handled = true;
            return;
        }

        var nextValue = BuildNextTextValue(textBox, e.Text);
        // Setting Handled blocks the keystroke. A full field still accepts typing over a
        // selection, because the selected characters are removed first.
        e.Handled = nextValue.Length > 10;
    }

    private void PhoneTextBox_OnPasting(object sender, DataObjectPastingEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        // A paste with no text format is cancelled outright.
        if (!e.DataObject.GetDataPresent(DataFormats.Text))
        {
            e.CancelCommand();
            return;
        }

        var pastingText = e.DataObject.GetData(DataFormats.Text) as string ?? string.Empty;
        if (NonDigitRegex.IsMatch(pastingText))
        {
            e.CancelCommand();
            return;
        }

        var nextValue = BuildNextTextValue(textBox, pastingText);
        if (nextValue.Length > 10)
        {
            e.CancelCommand();
        }
    }

    private static string BuildNextTextValue(TextBox textBox, string input)
    {
        var currentValue = textBox.Text ?? string.Empty;
        // For example, text "12345" with selection start 1 and length 2, plus input "9", gives
        // "145" and then "1945".
        return currentValue
            .Remove(textBox.SelectionStart, textBox.SelectionLength)
            .Insert(textBox.SelectionStart, input);
    }
}
