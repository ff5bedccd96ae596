/*
 * Code-behind for a reusable dashboard tile whose title, value text, accent brush, action label
 * and two commands are dependency properties that a parent view can bind. A left-button release
 * anywhere on the card runs CardCommand, unless the click came from a button inside the card. Such
 * clicks are left to the button's own command, so one click never fires both.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GymManagement.App.Views.Controls;

public partial class DashboardMetricCard : UserControl
{
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(nameof(Title), typeof(string), typeof(DashboardMetricCard), new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty ValueTextProperty =
        DependencyProperty.Register(nameof(ValueText), typeof(string), typeof(DashboardMetricCard), new PropertyMetadata(string.Empty));

    /// <summary>
    /// The default accent is a fixed RGB brush, created once and used as the default for every card
    /// that does not set its own.
    /// </summary>
    public static readonly DependencyProperty AccentBrushProperty =
        DependencyProperty.Register(nameof(AccentBrush), typeof(Brush), typeof(DashboardMetricCard), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(59, 130, 246))));

    public static readonly DependencyProperty ActionTextProperty =
        DependencyProperty.Register(nameof(ActionText), typeof(string), typeof(DashboardMetricCard), new PropertyMetadata("View"));

    public static readonly DependencyProperty ShowActionProperty =
        DependencyProperty.Register(nameof(ShowAction), typeof(bool), typeof(DashboardMetricCard), new PropertyMetadata(true));

    /// <summary>
    /// Both commands default to null; CardContainer_MouseLeftButtonUp treats a null CardCommand as
    /// nothing to run.
    /// </summary>
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(DashboardMetricCard), new PropertyMetadata(null));

    public static readonly DependencyProperty CardCommandProperty =
        DependencyProperty.Register(nameof(CardCommand), typeof(ICommand), typeof(DashboardMetricCard), new PropertyMetadata(null));

    public DashboardMetricCard()
    {
        InitializeComponent();
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string ValueText
    {
        get => (string)GetValue(ValueTextProperty);
        set => SetValue(ValueTextProperty, value);
    }

    public Brush AccentBrush
    {
        get => (Brush)GetValue(AccentBrushProperty);
        set => SetValue(AccentBrushProperty, value);
    }

    public string ActionText
    {
        get => (string)GetValue(ActionTextProperty);
        set => SetValue(ActionTextProperty, value);
    }

    public bool ShowAction
    {
        get => (bool)GetValue(ShowActionProperty);
        set => SetValue(ShowActionProperty, value);
    }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public ICommand? CardCommand
    {
        get => (ICommand?)GetValue(CardCommandProperty);
        set => SetValue(CardCommandProperty, value);
    }

    /// <summary>
    /// Runs CardCommand only when one is bound and its CanExecute passes with a null parameter;
    /// clicks that started inside a button return first.
    /// </summary>
    private void CardContainer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (IsClickFromButton(e.OriginalSource as DependencyObject))
        {
            return;
        }

        if (CardCommand?.CanExecute(null) == true)
        {
            CardCommand.Execute(null);
        }
    }

    /// <summary>
    /// Walks up the visual tree from the element that was hit. It returns true at the first Button,
    /// which may be that element itself, and false once GetParent reaches the root and yields null.
    /// </summary>
    private static bool IsClickFromButton(DependencyObject? source)
    {
        while (source is not null)
        {
            if (source is Button)
            {
                return true;
            }

            source = VisualTreeHelper.GetParent(source);
        }

        return false;
    }
}
