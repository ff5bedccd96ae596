/*
 * Hosts the plan form window over a PlanFormViewModel and limits the price box to digits with at
 * most one decimal point, for typing and pasting alike. Each check runs on the text as it would
 * read after the edit.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GymManagement.App.ViewModels;

namespace GymManagement.App.Views
{
    public partial class PlanFormView : Window
    {
        /// <summary>
        /// Any character other than an ASCII digit or '.' rejects the whole edit.
        /// </summary>
        private static readonly Regex InvalidPriceCharsRegex = new Regex("[^0-9.]+", RegexOptions.Compiled);

        public PlanFormView(PlanFormViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            // Lets the view model close the window without holding a reference to it.
            vm.CloseAction = () => Close();
        }

        private void PriceTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is not TextBox textBox)
                return;

            if (InvalidPriceCharsRegex.IsMatch(e.Text))
            {
                e.Handled = true;
                return;
            }

            var nextValue = BuildNextValue(textBox, e.Text);
            e.Handled = HasMoreThanOneDecimalPoint(nextValue);
        }

        private void PriceTextBox_OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (sender is not TextBox textBox)
                return;

            if (!e.DataObject.GetDataPresent(DataFormats.Text))
            {
                e.CancelCommand();
                return;
            }

            var raw = e.DataObject.GetData(DataFormats.Text) as string ?? string.Empty;
            if (InvalidPriceCharsRegex.IsMatch(raw))
            {
                e.CancelCommand();
                return;
            }

            var nextValue = BuildNextValue(textBox, raw);
            if (HasMoreThanOneDecimalPoint(nextValue))
                e.CancelCommand();
        }

        private static bool HasMoreThanOneDecimalPoint(string value)
            => value.Count(c => c == '.') > 1;

        /// <summary>
        /// Replaces the selection with the input, as the edit would. For example, text "1.5" with
        /// "1." selected (start 0, length 2) and input "2." gives "2.5", which is accepted even
        /// though the input itself holds a dot.
        /// </summary>
        private static string BuildNextValue(TextBox textBox, string input)
        {
            return (textBox.Text ?? string.Empty)
                .Remove(textBox.SelectionStart, textBox.SelectionLength)
                .Insert(textBox.SelectionStart, input);
        }
    }
}
