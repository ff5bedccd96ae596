/*
 * Picks a background brush from an int day count: negative gives light red, 0 to 5 gives amber,
 * and larger counts or non-int values give Transparent; converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace GymManagement.App.Converters;

public class ExpiryToBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is int days)
        {
            if (days < 0)
                return new SolidColorBrush(Color.FromRgb(255, 199, 206));   // red

            if (days <= 5)
                return new SolidColorBrush(Color.FromRgb(255, 235, 156));   // amber
        }

        return Brushes.Transparent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
