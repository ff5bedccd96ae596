/*
 * Adds the dashboard's WPF side: one command per member card and the revenue sparkline points.
 * Each card command calls the callback given to the constructor with a single filter, which opens
 * the member list. The commands and the points are built on first read and then cached. The points
 * therefore reflect RecentMonthsRevenue as it stood at that first read.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GymManagement.App.Commands;
using GymManagement.Core.Enums;

namespace GymManagement.App.ViewModels;

public partial class DashboardViewModel
{
    private const double SparklineWidth = 160;
    private const double SparklineHeight = 40;

    private RelayCommand? _showAllMembersCommand;
    private RelayCommand? _showActiveMembersCommand;
    private RelayCommand? _showExpiredMembersCommand;
    private RelayCommand? _showExpiringSoonCommand;
    private RelayCommand? _showNewThisMonthCommand;
    private PointCollection? _revenueSparklinePoints;

    public RelayCommand ShowAllMembersCommand => _showAllMembersCommand ??= new RelayCommand(_ => _openMembers(MemberFilterType.All));
    public RelayCommand ShowActiveMembersCommand => _showActiveMembersCommand ??= new RelayCommand(_ => _openMembers(MemberFilterType.ActiveOnly));
    public RelayCommand ShowExpiredMembersCommand => _showExpiredMembersCommand ??= new RelayCommand(_ => _openMembers(MemberFilterType.ExpiredOnly));
    public RelayCommand ShowExpiringSoonCommand => _showExpiringSoonCommand ??= new RelayCommand(_ => _openMembers(MemberFilterType.ExpiringSoon));
    public RelayCommand ShowNewThisMonthCommand => _showNewThisMonthCommand ??= new RelayCommand(_ => _openMembers(MemberFilterType.NewThisMonth));

    /// <summary>
    /// RecentMonthsRevenue scaled into a 160 x 40 box, the highest month at the top.
    /// </summary>
    public PointCollection RevenueSparklinePoints => _revenueSparklinePoints ??= BuildSparklinePoints();

    private PointCollection BuildSparklinePoints()
    {
        var points = new PointCollection();
        // Max throws on an empty sequence, but the constructor always fills six months.
        var max = RecentMonthsRevenue.Max();
        for (var i = 0; i < RecentMonthsRevenue.Count; i++)
        {
            // Count - 1 gaps span the full width, so with six months x steps by 32, from 0 to 160.
            var x = i * SparklineWidth / (RecentMonthsRevenue.Count - 1);
            // Canvas y grows downward, so the highest month sits at 0. For example, max 50000 and
            // a month of 25000 give y = 40 - 0.5 * 40 = 20. All-zero revenue draws a flat line
            // along the bottom instead of dividing by zero.
            var y = max == 0 ? SparklineHeight : SparklineHeight - (double)(RecentMonthsRevenue[i] / max) * SparklineHeight;
            points.Add(new Point(x, y));
        }
        return points;
    }
}
