/*
 * Restricts a price text box to digits with at most one decimal point. Both typed characters and
 * pasted text are checked against the text the box would hold once the input replaces the current
 * selection.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GymManagement.App.Views;

public partial class PlanWorkspaceFormView : UserControl
{
    /// <summary>
    /// Matches any run of characters other than ASCII digits and '.', so any match means the input
    /// is rejected.
    /// </summary>
    private static readonly Regex InvalidPriceCharsRegex = new("[^0-9.]+", RegexOptions.Compiled);

    public PlanWorkspaceFormView()
    {
        InitializeComponent();
    }

    private void PriceTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        if (InvalidPriceCharsRegex.IsMatch(e.Text))
        {
            e.Handled = true;
            return;
        }

        var nextValue = BuildNextValue(textBox, e.Text);
        // Example: with text 12.5 and the caret at the end, typing '.' yields 12.5. with two
        // points, so the keystroke is swallowed.
        e.Handled = HasMoreThanOneDecimalPoint(nextValue);
    }

    private void PriceTextBox_OnPasting(object sender, DataObjectPastingEventArgs e)
    {
        if (sender is not TextBox textBox)
        {
            return;
        }

        // Non-text data such as files or images cancels the paste outright.
        if (!e.DataObject.GetDataPresent(DataFormats.Text))
        {
            e.CancelCommand();
            return;
        }

        var pastedText = e.DataObject.GetData(DataFormats.Text) as string ?? string.Empty;
        if (InvalidPriceCharsRegex.IsMatch(pastedText))
        {
            e.CancelCommand();
            return;
        }

        var nextValue = BuildNextValue(textBox, pastedText);
        if (HasMoreThanOneDecimalPoint(nextValue))
        {
            e.CancelCommand();
        }
    }

    private static bool HasMoreThanOneDecimalPoint(string value)
    {
        return value.Count(c => c == '.') > 1;
    }

    private static string BuildNextValue(TextBox textBox, string input)
    {
        var currentText = textBox.Text ?? string.Empty;
        return currentText
            .Remove(textBox.SelectionStart, textBox.SelectionLength)
            .Insert(textBox.SelectionStart, input);
    }
}
