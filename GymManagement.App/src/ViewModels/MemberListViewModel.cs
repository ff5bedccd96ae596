/*
 * Drives a member list screen with a side workspace panel for viewing, adding, renewing, editing
 * and deleting gym members. LoadMembers reads every member from the member service, applies the
 * status filter, sorts newest first and stores the result in _allMembers; FilterMembers then
 * narrows that list by the search text into the bound Members collection. The workspace panel
 * hosts one child view model at a time, either profile, add form or renewal, and each is handed
 * callbacks that route back here. Every data-changing action first passes the security PIN check
 * and finishes by reloading the list, which also refreshes or closes the open workspace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GymManagement.App.Commands;
using GymManagement.App.Licensing;
using GymManagement.App.Models;
using GymManagement.App.Services;
using GymManagement.App.Views;
using GymManagement.Core.Enums;
using GymManagement.Core.Interfaces;
using GymManagement.Core.Models;
using GymManagement.Data.Services;

namespace GymManagement.App.ViewModels
{
    public class MemberListViewModel : BaseViewModel
    {
        private readonly IMemberService _memberService;
        private readonly IPlanService _planService;
        private readonly PaymentService _paymentService;

        /// <summary>
        /// Status-filtered, start-date-sorted members before the search text is applied;
        /// FilterMembers always rebuilds Members from this list.
        /// </summary>
        private List<Member> _allMembers = new List<Member>();
        private ObservableCollection<Member> _members = new();
        private string _searchText = string.Empty;
        /// <summary>
        /// Holds the dropdown text and must match an entry of MemberStatusFilterOptions for the
        /// dropdown to show a selection.
        /// </summary>
        private string _selectedMemberStatusFilter = "All";
        private MemberFilterType _currentFilter;
        private bool _canAddMember = true;
        private bool _openAddWorkspaceOnLoad;
        /// <summary>
        /// Set only while SyncSelectedMemberStatusFilter writes the dropdown value, so that write
        /// does not reload the list a second time.
        /// </summary>
        private bool _suppressMemberStatusFilterChange;
        private bool _isWorkspaceOpen;
        private string _workspaceTitle = "Workspace";
        private MemberWorkspaceMode _workspaceMode;
        private Member? _selectedMemberForWorkspace;
        private object? _workspaceContent;

        public ObservableCollection<Member> Members
        {
            get => _members;
            set => SetProperty(ref _members, value);
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                // Any change to the text re-runs the search over the already loaded _allMembers
                // without querying the service again.
                if (SetProperty(ref _searchText, value))
                    FilterMembers();
            }
        }

        public IReadOnlyList<string> MemberStatusFilterOptions { get; } = new[]
        {
            "All",
            "Active Members",
            "Expired Members"
        };

        public string SelectedMemberStatusFilter
        {
            get => _selectedMemberStatusFilter;
            set
            {
                if (!SetProperty(ref _selectedMemberStatusFilter, value))
                    return;

                // Programmatic syncs only update the displayed text; the caller has already set
                // _currentFilter and loads the list itself.
                if (_suppressMemberStatusFilterChange)
                    return;

                var selectedFilter = ToMemberFilterType(value);
                if (selectedFilter == _currentFilter)
                    return;

                // syncSelection is false because the dropdown already shows this value.
                ApplyMemberFilter(selectedFilter, syncSelection: false);
            }
        }

        public bool CanAddMember
        {
            get => _canAddMember;
            private set
            {
                // Forces WPF to re-query CanExecute, so the two add commands enable or disable as
                // soon as the trial count changes.
                if (SetProperty(ref _canAddMember, value))
                    CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool IsWorkspaceOpen
        {
            get => _isWorkspaceOpen;
            private set => SetProperty(ref _isWorkspaceOpen, value);
        }

        public string WorkspaceTitle
        {
            get => _workspaceTitle;
            private set => SetProperty(ref _workspaceTitle, value);
        }

        public MemberWorkspaceMode WorkspaceMode
        {
            get => _workspaceMode;
            private set => SetProperty(ref _workspaceMode, value);
        }

        public Member? SelectedMemberForWorkspace
        {
            get => _selectedMemberForWorkspace;
            private set => SetProperty(ref _selectedMemberForWorkspace, value);
        }

        public object? WorkspaceContent
        {
            get => _workspaceContent;
            private set => SetProperty(ref _workspaceContent, value);
        }

        public RelayCommand AddMemberCommand { get; }
        public RelayCommand AddExistingMemberCommand { get; }
        public RelayCommand EditMemberCommand { get; }
        public RelayCommand DeleteMemberCommand { get; }
        public RelayCommand RenewCommand { get; }
        public RelayCommand ViewProfileCommand { get; }
        public RelayCommand ResetFilterCommand { get; }
        public RelayCommand CloseWorkspaceCommand { get; }

        public MemberListViewModel(MemberFilterType filter = MemberFilterType.All, bool openAddWorkspaceOnLoad = false)
        {
            _memberService = new MemberService();
            _planService = new PlanService();
            _paymentService = new PaymentService();
            _currentFilter = filter;
            _openAddWorkspaceOnLoad = openAddWorkspaceOnLoad;
            // Runs before the commands exist, so the dropdown text matches the filter passed in;
            // filters without a dropdown entry show as "All".
            SyncSelectedMemberStatusFilter(_currentFilter);

            AddMemberCommand = new RelayCommand(_ => OpenAddWorkspace(MemberAddMode.NewSignup), _ => CanAddMember);
            AddExistingMemberCommand = new RelayCommand(_ => OpenAddWorkspace(MemberAddMode.ExistingImport), _ => CanAddMember);
            EditMemberCommand = new RelayCommand(m => { if (m is Member member) EditMember(member); });
            DeleteMemberCommand = new RelayCommand(m => { if (m is Member member) DeleteMember(member); });
            // The can-execute check lets the Renew button disable itself for members outside the
            // renewal rules.
            RenewCommand = new RelayCommand(m => { if (m is Member member) RenewMember(member); }, m => m is Member member && CanRenewMember(member));
            ViewProfileCommand = new RelayCommand(m => { if (m is Member member) OpenProfile(member); });
            ResetFilterCommand = new RelayCommand(_ => ApplyMemberFilter(MemberFilterType.All));
            CloseWorkspaceCommand = new RelayCommand(_ => CloseWorkspace());

            // The list has to be loaded before the add workspace opens so that RefreshCanAddMember
            // sees the current member count.
            LoadMembers(_currentFilter);

            if (_openAddWorkspaceOnLoad)
            {
                // Cleared before opening so the add workspace is only opened automatically once.
                _openAddWorkspaceOnLoad = false;
                OpenAddWorkspace(MemberAddMode.NewSignup);
            }
        }

        public void OpenProfile(Member member)
        {
            if (member == null) return;

            // Re-reads the member by id so the profile shows stored values rather than a possibly
            // stale row object, and falls back to the passed instance if it is no longer found.
            var latest = FindMemberById(member.Id) ?? member;
            var viewModel = new MemberWorkspaceProfileViewModel(
                latest,
                onEdit: EditWorkspaceMember,
                onRenew: RenewWorkspaceMember,
                onDelete: DeleteWorkspaceMember,
                onClose: CloseWorkspace);

            SelectedMemberForWorkspace = latest;
            WorkspaceMode = MemberWorkspaceMode.Profile;
            WorkspaceTitle = "Member Profile";
            WorkspaceContent = viewModel;
            IsWorkspaceOpen = true;
        }

        public void EditMember(Member member)
        {
            if (member == null) return;
            if (!EnsurePinUnlocked("Edit Member")) return;

            try
            {
                // Editing uses a modal window instead of the workspace; the list reloads once the
                // dialog closes, whether or not anything was saved.
                var vm = new MemberFormViewModel(member, MemberAddMode.NewSignup);
                var win = new MemberFormView(vm);
                win.ShowDialog();
                ReloadMembers();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Edit Member failed.\n\n" + ex.GetBaseException().Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public void DeleteMember(Member member)
        {
            DeleteMemberInternal(member);
        }

        public void RenewMember(Member member)
        {
            // The renewal rules are checked here to show a message, and OpenRenewWorkspace checks
            // them again because it is also reached from the profile workspace.
            if (!EnsurePinUnlocked("Renew Membership")) return;
            if (!CanRenewMember(member))
            {
                MessageBox.Show(
                    MemberRenewalPolicy.GetRenewalWindowMessage(),
                    "Renewal Not Available",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            OpenRenewWorkspace(member, returnToProfile: false);
        }

        public bool CanRenewMember(Member member)
        {
            return MemberRenewalPolicy.CanRenew(member);
        }

        private static Window? GetOwnerWindow()
        {
            // Returns null without a running WPF application; otherwise prefers the active window
            // and falls back to the main window as the dialog owner.
            if (Application.Current == null) return null;
            return Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                   ?? Application.Current.MainWindow;
        }

        private void OpenAddWorkspace(MemberAddMode addMode)
        {
            if (!EnsurePinUnlocked("Add Member")) return;

            // Counts members afresh instead of trusting the cached flag, since members may have
            // been added since the last load.
            RefreshCanAddMember();
            if (!CanAddMember)
            {
                // When the notice reports true, the settings page is opened through the main
                // window's view model; without that view model nothing more happens.
                if (LicenseNoticeService.ShowTrialLimitNotice(GetOwnerWindow()))
                {
                    var mainVm = Application.Current?.MainWindow?.DataContext as MainLayoutViewModel;
                    mainVm?.ShowSettingsCommand.Execute(null);
                }
                return;
            }

            try
            {
                var viewModel = new MemberFormViewModel(null, addMode);
                // Saving or cancelling the form reloads the list first so the count and rows are
                // current, then clears the workspace.
                viewModel.CloseAction = () =>
                {
                    ReloadMembers();
                    CloseWorkspace();
                };
                WorkspaceMode = MemberWorkspaceMode.Add;
                WorkspaceTitle = addMode == MemberAddMode.ExistingImport ? "Add Existing Member" : "Add Member";
                WorkspaceContent = viewModel;
                IsWorkspaceOpen = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Add Member failed.\n\n" + ex.GetBaseException().Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OpenRenewWorkspace(Member member, bool returnToProfile)
        {
            if (member == null) return;
            if (!EnsurePinUnlocked("Renew Membership")) return;
            if (!CanRenewMember(member))
            {
                MessageBox.Show(
                    MemberRenewalPolicy.GetRenewalWindowMessage(),
                    "Renewal Not Available",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            // The plan is looked up from the freshest stored copy of the member, because its
            // PlanId may have changed since the row was loaded.
            var latest = FindMemberById(member.Id) ?? member;
            var plan = _planService.GetById(latest.PlanId);

            if (plan == null)
            {
                MessageBox.Show("Plan not found for this member.");
                return;
            }

            var viewModel = new MemberWorkspaceRenewViewModel(
                latest,
                plan,
                onConfirm: selected => ConfirmWorkspaceRenewal(latest.Id, selected, returnToProfile),
                onCancel: () =>
                {
                    // When the renewal was opened from the profile, cancelling goes back to that
                    // profile; if the member no longer exists the workspace closes.
                    if (returnToProfile) OpenProfileByIdOrClose(latest.Id);
                    else CloseWorkspace();
                });

            SelectedMemberForWorkspace = latest;
            WorkspaceMode = MemberWorkspaceMode.Renew;
            WorkspaceTitle = "Renew Membership";
            WorkspaceContent = viewModel;
            IsWorkspaceOpen = true;
        }

        private void ConfirmWorkspaceRenewal(int memberId, PlanDurationOption selected, bool returnToProfile)
        {
            // The member may have been deleted while the renewal panel was open; in that case the
            // list reloads and the panel closes.
            var member = FindMemberById(memberId);
            if (member == null)
            {
                MessageBox.Show("Member not found.");
                ReloadMembers();
                CloseWorkspace();
                return;
            }

            try
            {
                // StartDate is set before CalculateRenewedExpiry runs, so the policy receives the
                // member with the new start date already in place.
                member.StartDate = DateTime.Today;
                member.ExpiryDate = MemberRenewalPolicy.CalculateRenewedExpiry(member, selected.DurationInDays, DateTime.Today);
                // The member is saved before the payment record is added, and both happen inside
                // the same try block.
                _memberService.Update(member);

                // The payment copies the price and both duration fields from the chosen option, so
                // the record matches what was picked in the renewal panel.
                var payment = new Payment
                {
                    MemberId = member.Id,
                    Amount = selected.Price,
                    Date = DateTime.Now,
                    Type = "Renewal",
                    DurationInMonths = selected.DurationInMonths,
                    DurationInDays = selected.DurationInDays
                };
                _paymentService.Add(payment);
                // The returned task is discarded and not awaited, so the renewal does not wait for
                // the message to be sent.
                _ = WhatsAppNotificationService.Instance.SendRenewalSuccessAsync(member);

                // Reloads before reopening the profile so it shows the new expiry date.
                ReloadMembers();

                if (returnToProfile)
                    OpenProfileByIdOrClose(member.Id);
                else
                    CloseWorkspace();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Renew Member failed.\n\n" + ex.GetBaseException().Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Returns true only when the user confirmed and the delete call finished without throwing;
        /// false covers a null member, a failed PIN check, cancelling and any error.
        /// </summary>
        private bool DeleteMemberInternal(Member? member)
        {
            if (member == null) return false;
            if (!EnsurePinUnlocked("Delete Member")) return false;

            try
            {
                var confirmDialog = new DeleteMemberConfirmDialogView(member.Name);
                var owner = GetOwnerWindow();
                if (owner != null)
                    confirmDialog.Owner = owner;

                var confirmed = confirmDialog.ShowDialog();
                // ShowDialog returns a nullable bool, and closing the dialog without a choice
                // gives null, which counts as not confirmed.
                if (confirmed != true)
                    return false;

                _memberService.Delete(member.Id);
                ReloadMembers();
                // Closes the workspace if it still shows the deleted member.
                if (SelectedMemberForWorkspace?.Id == member.Id)
                    CloseWorkspace();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Delete Member failed.\n\n" + ex.GetBaseException().Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        private void EditWorkspaceMember()
        {
            if (SelectedMemberForWorkspace == null) return;
            // The id is captured first because EditMember reloads the list, and that reload can
            // replace SelectedMemberForWorkspace with a new instance or clear it.
            var memberId = SelectedMemberForWorkspace.Id;
            EditMember(SelectedMemberForWorkspace);
            OpenProfileByIdOrClose(memberId);
        }

        private void RenewWorkspaceMember()
        {
            if (SelectedMemberForWorkspace == null) return;
            OpenRenewWorkspace(SelectedMemberForWorkspace, returnToProfile: true);
        }

        private void DeleteWorkspaceMember()
        {
            if (SelectedMemberForWorkspace == null) return;
            // The result is ignored; the reload inside DeleteMemberInternal closes the workspace
            // if the member is gone.
            DeleteMemberInternal(SelectedMemberForWorkspace);
        }

        private void OpenProfileByIdOrClose(int memberId)
        {
            var latest = FindMemberById(memberId);
            if (latest == null)
            {
                CloseWorkspace();
                return;
            }
            OpenProfile(latest);
        }

        private Member? FindMemberById(int memberId)
        {
            // Each lookup fetches every member from the service and scans them, so it always
            // reflects stored data rather than the filtered list.
            return _memberService.GetAll().FirstOrDefault(x => x.Id == memberId);
        }

        private void CloseWorkspace()
        {
            // Restores the same values the fields start with, so the panel looks the same as
            // before any workspace was opened.
            WorkspaceContent = null;
            WorkspaceMode = MemberWorkspaceMode.None;
            WorkspaceTitle = "Workspace";
            SelectedMemberForWorkspace = null;
            IsWorkspaceOpen = false;
        }

        private void ReloadMembers()
        {
            LoadMembers(_currentFilter);
        }

        private void ApplyMemberFilter(MemberFilterType filter, bool syncSelection = true)
        {
            // Stored before loading so that later reloads, such as after saves or deletes, keep
            // the same filter.
            _currentFilter = filter;
            if (syncSelection)
                SyncSelectedMemberStatusFilter(filter);

            LoadMembers(_currentFilter);
        }

        private void SyncSelectedMemberStatusFilter(MemberFilterType filter)
        {
            var filterText = ToMemberStatusFilterText(filter);
            // Ordinal comparison; if the text already matches, nothing is written and the
            // suppression flag is never touched.
            if (string.Equals(filterText, _selectedMemberStatusFilter, StringComparison.Ordinal))
                return;

            _suppressMemberStatusFilterChange = true;
            SelectedMemberStatusFilter = filterText;
            // The flag is reset right after the setter, which returns early while the flag is set,
            // so the setter cannot run ApplyMemberFilter again.
            _suppressMemberStatusFilterChange = false;
        }

        private static MemberFilterType ToMemberFilterType(string? selectedValue)
        {
            // Any text other than the two status options, including null, maps to All.
            return selectedValue switch
            {
                "Active Members" => MemberFilterType.ActiveOnly,
                "Expired Members" => MemberFilterType.ExpiredOnly,
                _ => MemberFilterType.All
            };
        }

        private static string ToMemberStatusFilterText(MemberFilterType filter)
        {
            // Only ActiveOnly and ExpiredOnly have dropdown text; ExpiringSoon, NewThisMonth and
            // All all show as "All".
            return filter switch
            {
                MemberFilterType.ActiveOnly => "Active Members",
                MemberFilterType.ExpiredOnly => "Expired Members",
                _ => "All"
            };
        }

        private void FilterMembers()
        {
            // A blank or whitespace-only search shows the whole status-filtered list.
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                Members = new ObservableCollection<Member>(_allMembers);
                return;
            }

            var q = SearchText.Trim();

            // Matches name or plan name anywhere, ignoring case; for example the query " gold " is
            // trimmed to "gold" and matches a member whose plan is named "Gold Monthly". A member
            // with no plan can only match by name.
            var filtered = _allMembers
                .Where(m =>
                    m.Name.Contains(q, StringComparison.OrdinalIgnoreCase) ||
                    (m.Plan?.Name?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false)
                )
                .ToList();

            // A new collection is assigned each time instead of changing the existing one, so the
            // Members property setter notifies the view.
            Members = new ObservableCollection<Member>(filtered);
        }

        private void LoadMembers(MemberFilterType filter)
        {
            // totalMembers keeps the unfiltered list for the trial count and for finding the
            // workspace member when the filter hides it.
            var totalMembers = _memberService.GetAll().ToList();
            var members = totalMembers;

            var today = DateTime.Today;
            // Builds a range from the first day of the current month up to the first day of the
            // next; AddMonths moves December on to January of the following year.
            var firstDayThisMonth = new DateTime(today.Year, today.Month, 1);
            var firstDayNextMonth = firstDayThisMonth.AddMonths(1);

            switch (filter)
            {
                case MemberFilterType.ActiveOnly:
                    // A RemainingDays value of 0 counts as active, so Active and Expired together
                    // cover every member exactly once.
                    members = members.Where(m => m.RemainingDays >= 0).ToList();
                    break;
                case MemberFilterType.ExpiredOnly:
                    members = members.Where(m => m.RemainingDays < 0).ToList();
                    break;
                case MemberFilterType.ExpiringSoon:
                    // Inclusive on both ends: members with 0 to 5 remaining days, so 5 is included
                    // and -1 is not.
                    members = members.Where(m => m.RemainingDays <= 5 && m.RemainingDays >= 0).ToList();
                    break;
                case MemberFilterType.NewThisMonth:
                    members = members.Where(m => m.StartDate >= firstDayThisMonth && m.StartDate < firstDayNextMonth)
                                     .ToList();
                    break;
                case MemberFilterType.All:
                default:
                    break;
            }

            // Newest start dates come first, and the search keeps this order because it filters
            // without re-sorting.
            members = members.OrderByDescending(m => m.StartDate).ToList();
            _allMembers = members;
            FilterMembers();
            // Uses the unfiltered count so the trial limit applies to all members, whatever filter
            // is shown.
            RefreshCanAddMember(totalMembers.Count);

            if (SelectedMemberForWorkspace != null)
            {
                // The filtered list is searched first, then the full list, so a profile stays open
                // even when the filter hides its member.
                var latest = members.FirstOrDefault(m => m.Id == SelectedMemberForWorkspace.Id)
                    ?? totalMembers.FirstOrDefault(m => m.Id == SelectedMemberForWorkspace.Id);

                // Only the profile view is refreshed in place; add and renew panels keep their own
                // data.
                if (latest != null && WorkspaceContent is MemberWorkspaceProfileViewModel)
                {
                    SelectedMemberForWorkspace = latest;
                    var profileVm = (MemberWorkspaceProfileViewModel)WorkspaceContent!;
                    profileVm.Refresh(latest);
                }
                else if (latest == null && IsWorkspaceOpen)
                {
                    CloseWorkspace();
                }
            }
        }

        private void RefreshCanAddMember(int? totalMembers = null)
        {
            // Outside the trial, adding is never limited by count.
            if (!LicenseAccessPolicy.IsTrialActive())
            {
                CanAddMember = true;
                return;
            }

            var count = totalMembers ?? _memberService.GetAll().Count();
            // With 9 stored members CanAddMember is true, and with 10 it becomes false.
            CanAddMember = count < 10;
        }

        private static bool EnsurePinUnlocked(string actionName)
        {
            // A false result makes every calling action stop before it changes anything.
            return SecurityPinGuard.EnsureAccess(actionName, GetOwnerWindow());
        }
    }
}
