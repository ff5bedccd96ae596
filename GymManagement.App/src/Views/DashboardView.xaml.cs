/*
 * Passes the revenue growth grid's width to the dashboard view model, which decides whether the
 * revenue sparkline is shown. The width is sent on load, when the data context changes and on each
 * resize. When the data context is not a DashboardViewModel, nothing happens.
 */
using System.Windows;
using System.Windows.Controls;
using GymManagement.App.ViewModels;

namespace GymManagement.App.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }

    private void DashboardView_Loaded(object sender, RoutedEventArgs e)
    {
        UpdateSparklineVisibilityFromCurrentWidth();
    }

    private void DashboardView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // A newly assigned view model gets the current width without waiting for a resize.
        UpdateSparklineVisibilityFromCurrentWidth();
    }

    private void RevenueGrowthGrid_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (DataContext is DashboardViewModel vm)
        {
            vm.UpdateRevenueSparklineVisibility(e.NewSize.Width);
        }
    }

    private void UpdateSparklineVisibilityFromCurrentWidth()
    {
        if (DataContext is DashboardViewModel vm)
        {
            vm.UpdateRevenueSparklineVisibility(RevenueGrowthGrid.ActualWidth);
        }
    }
}
