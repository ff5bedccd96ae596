/*
 * Backs a membership plans screen by loading every plan from PlanService, splitting them by
 * IsActive into two name-sorted collections, and deriving summary tiles from MemberService member
 * data. The add, edit, activate and deactivate commands each pass a PIN check before doing
 * anything. Add and edit open a side workspace holding a PlanFormViewModel whose CloseAction
 * reloads the plans and then closes the workspace. A successful activate or deactivate, and each
 * form close, ends in LoadPlans, which replaces both collections and recomputes the tiles.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GymManagement.App.Commands;
using GymManagement.Core.Models;
using GymManagement.Data.Services;

namespace GymManagement.App.ViewModels
{
    public class PlansViewModel : BaseViewModel
    {
        /// <summary>
        /// Both services are field initializers, so they exist before the constructor body calls
        /// LoadPlans, which depends on them.
        /// </summary>
        private readonly PlanService  _service       = new PlanService();
        private readonly MemberService _memberService = new MemberService();

        private string _headerDateText = string.Empty;
        /// <summary>
        /// These defaults match the text UpdateSummaryTiles writes back when no current member has
        /// a named plan.
        /// </summary>
        private string _mostPopularPlanName = "No active plans";
        private string _mostPopularPlanSubtitle = "No active subscriptions yet";
        private int _totalActiveSubscriptions;

        public string HeaderDateText
        {
            get => _headerDateText;
            set => SetProperty(ref _headerDateText, value);
        }

        public string MostPopularPlanName
        {
            get => _mostPopularPlanName;
            set => SetProperty(ref _mostPopularPlanName, value);
        }

        public string MostPopularPlanSubtitle
        {
            get => _mostPopularPlanSubtitle;
            set => SetProperty(ref _mostPopularPlanSubtitle, value);
        }

        public int TotalActiveSubscriptions
        {
            get => _totalActiveSubscriptions;
            set => SetProperty(ref _totalActiveSubscriptions, value);
        }
        public RelayCommand AddPlanCommand         { get; }
        public RelayCommand EditPlanCommand        { get; }
        public RelayCommand DeactivatePlanCommand  { get; }
        public RelayCommand ActivatePlanCommand    { get; }

        /// <summary>
        /// LoadPlans assigns whole new collections instead of clearing these, so bindings only
        /// update through the explicit OnPropertyChanged calls made there.
        /// </summary>
        public ObservableCollection<Plan> ActivePlans      { get; set; } = new();
        public ObservableCollection<Plan> DeactivatedPlans { get; set; } = new();

        private bool _isWorkspaceOpen;
        public bool IsWorkspaceOpen
        {
            get => _isWorkspaceOpen;
            private set => SetProperty(ref _isWorkspaceOpen, value);
        }

        private string _workspaceTitle = "Add Plan";
        public string WorkspaceTitle
        {
            get => _workspaceTitle;
            private set => SetProperty(ref _workspaceTitle, value);
        }

        /// <summary>
        /// Holds the form view model shown in the workspace, and is null while the workspace is
        /// closed.
        /// </summary>
        private object? _workspaceContent;
        public object? WorkspaceContent
        {
            get => _workspaceContent;
            private set => SetProperty(ref _workspaceContent, value);
        }

        public RelayCommand CloseWorkspaceCommand { get; }

        public PlansViewModel()
        {
            // Uses the current culture's weekday and month names, and is set once at construction
            // without being refreshed.
            HeaderDateText = DateTime.Now.ToString("dddd, dd MMMM yyyy");
            LoadPlans();

            AddPlanCommand = new RelayCommand(_ => OpenAddWorkspace());
            EditPlanCommand = new RelayCommand(p =>
            {
                if (p is Plan plan)
                    OpenEditWorkspace(plan);
            });
            CloseWorkspaceCommand = new RelayCommand(_ => CloseWorkspace());

            DeactivatePlanCommand = new RelayCommand(p =>
            {
                if (p is not Plan plan) return;
                // The PIN is checked before the confirmation prompt, and a refused PIN ends the
                // command without any message.
                if (!EnsurePinUnlocked("Modify Membership Plans")) return;

                var confirm = MessageBox.Show(
                    $"Deactivate '{plan.Name}'? It will be hidden from new member plan selection.",
                    "Deactivate Plan",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (confirm != MessageBoxResult.Yes) return;

                try
                {
                    // If this throws, LoadPlans is skipped, so the lists keep their old state and
                    // only the error text is shown.
                    _service.Deactivate(plan.Id);
                    LoadPlans();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Unable to deactivate plan.\n\n{ex.Message}", "Action Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });

            ActivatePlanCommand = new RelayCommand(p =>
            {
                if (p is not Plan plan) return;
                if (!EnsurePinUnlocked("Modify Membership Plans")) return;

                try
                {
                    // Unlike deactivation, activation asks for no confirmation once the PIN check
                    // passes.
                    _service.Activate(plan.Id);
                    LoadPlans();
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Unable to activate plan.\n\n{ex.Message}", "Action Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });
        }

        private void LoadPlans()
        {
            // Sorting once before filtering keeps both the active and the deactivated lists in
            // alphabetical order.
            var all = _service.GetAll()
                .OrderBy(p => p.Name)
                .ToList();

            ActivePlans      = new(all.Where(p =>  p.IsActive));
            DeactivatedPlans = new(all.Where(p => !p.IsActive));
            // Needed because the collections are replaced rather than mutated, so the view would
            // otherwise keep showing the old instances.
            OnPropertyChanged(nameof(ActivePlans));
            OnPropertyChanged(nameof(DeactivatedPlans));
            UpdateSummaryTiles();
        }

        private void UpdateSummaryTiles()
        {
            var today = DateTime.Today;
            // Compares dates only, so a member whose expiry falls today still counts as active.
            var activeMembers = _memberService.GetAll()
                .Where(m => m.ExpiryDate.Date >= today)
                .ToList();

            TotalActiveSubscriptions = activeMembers.Count;

            // Groups by trimmed name, so plans sharing a name, or differing only by surrounding
            // spaces, are counted together. Members with no plan or a blank plan name add to the
            // total but not to this ranking. Ties go to the alphabetically first name: with three
            // members on Gold and three on Basic, Basic is chosen.
            var popular = activeMembers
                .Where(m => m.Plan != null && !string.IsNullOrWhiteSpace(m.Plan.Name))
                .GroupBy(m => m.Plan!.Name!.Trim())
                .Select(g => new { PlanName = g.Key, Count = g.Count() })
                .OrderByDescending(x => x.Count)
                .ThenBy(x => x.PlanName)
                .FirstOrDefault();

            if (popular == null)
            {
                MostPopularPlanName = "No active plans";
                MostPopularPlanSubtitle = "No active subscriptions yet";
                return;
            }

            MostPopularPlanName = popular.PlanName;
            // Pluralises on the count, giving "1 active subscription" for one member and "4 active
            // subscriptions" for four.
            MostPopularPlanSubtitle = $"{popular.Count} active subscription{(popular.Count == 1 ? string.Empty : "s")}";
        }
        // ── Workspace Open Methods ─────────────────────────────────────

        private void OpenAddWorkspace()
        {
            if (!EnsurePinUnlocked("Modify Membership Plans"))
                return;

            // Whenever the form invokes CloseAction, the plans are reloaded before the workspace
            // closes, so any saved change appears in the lists.
            var formVm = new PlanFormViewModel()
            {
                CloseAction = () => { LoadPlans(); CloseWorkspace(); }
            };
            WorkspaceTitle = "Add Plan";
            WorkspaceContent = formVm;
            IsWorkspaceOpen = true;
        }

        private void OpenEditWorkspace(Plan plan)
        {
            if (!EnsurePinUnlocked("Modify Membership Plans"))
                return;

            var formVm = new PlanFormViewModel(plan)
            {
                CloseAction = () => { LoadPlans(); CloseWorkspace(); }
            };
            WorkspaceTitle = "Edit Plan";
            WorkspaceContent = formVm;
            IsWorkspaceOpen = true;
        }

        private void CloseWorkspace()
        {
            WorkspaceContent = null;
            // Resets the title to its default so the next open starts from a clean state, even
            // though both open methods set their own title anyway.
            WorkspaceTitle = "Add Plan";
            IsWorkspaceOpen = false;
        }

        private static bool EnsurePinUnlocked(string actionName)
        {
            // The action name and owner window go to the guard, which decides access and owns any
            // prompt it shows.
            return Services.SecurityPinGuard.EnsureAccess(actionName, GetOwnerWindow());
        }

        private static Window? GetOwnerWindow()
        {
            // Prefers whichever window is currently active, falls back to MainWindow, and yields
            // null when there is no current Application.
            return Application.Current?.Windows
                .OfType<Window>()
                .FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
        }
    }
}
