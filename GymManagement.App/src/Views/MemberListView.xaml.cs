/*
 * Code-behind for a member list control that slides a workspace side panel open and closed in step
 * with its view model's IsWorkspaceOpen flag, and routes grid, row-menu and add-action combo box
 * input to view model methods and commands. The control subscribes to the view model's
 * PropertyChanged when it loads or its DataContext changes, and unsubscribes on unload, so only
 * one view model drives the panel at a time. Attaching snaps the panel to its state with no
 * animation. Later flag changes animate width, slide offset and opacity together in one tracked
 * storyboard, which is stopped before the next one starts so values carry over. A suppression flag
 * keeps the combo box's own index resets from being taken as user choices.
 */
using System;
using System.ComponentModel;
using GymManagement.App.ViewModels;
using GymManagement.Core.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GymManagement.App.Views
{
    public partial class MemberListView : UserControl
    {
        /// <summary>
        /// Panel width when fully open, in device-independent units, and the target width of the
        /// open animation.
        /// </summary>
        private const double WorkspaceOpenWidth = 500;
        /// <summary>
        /// Horizontal translate offset of the panel while closed; opening slides it from here to 0
        /// and closing slides it back.
        /// </summary>
        private const double WorkspaceClosedOffset = 28;

        /// <summary>
        /// The running storyboard, if any, or null when none is tracked; StopWorkspaceStoryboard
        /// freezes its values before a new one starts.
        /// </summary>
        private Storyboard? _workspaceStoryboard;
        /// <summary>
        /// Kept so the PropertyChanged handler can be removed when the view model changes or the
        /// control unloads.
        /// </summary>
        private MemberListViewModel? _workspaceVm;
        /// <summary>
        /// True only around programmatic SelectedIndex changes on the add-action combo box, so its
        /// SelectionChanged handler ignores them.
        /// </summary>
        private bool _suppressAddActionSelection;

        public MemberListView()
        {
            InitializeComponent();
            // Load and DataContext change can both attach the same view model; AttachWorkspaceVm
            // ignores repeats by reference.
            Loaded += MemberListView_Loaded;
            Unloaded += MemberListView_Unloaded;
            DataContextChanged += MemberListView_DataContextChanged;
        }

        /// <summary>
        /// Null when DataContext is any other type; the handlers below return early in that case.
        /// </summary>
        private MemberListViewModel? Vm => DataContext as MemberListViewModel;

        private void MemberListView_Loaded(object sender, RoutedEventArgs e)
        {
            AttachWorkspaceVm(DataContext as MemberListViewModel);
        }

        private void MemberListView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching with null removes the handler from the view model and also collapses the
            // panel at once.
            AttachWorkspaceVm(null);
            StopWorkspaceStoryboard();
        }

        private void MemberListView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AttachWorkspaceVm(e.NewValue as MemberListViewModel);
        }

        private void AttachWorkspaceVm(MemberListViewModel? vm)
        {
            // The same instance, or null followed by null, needs no rewiring; this prevents a
            // double subscription when Loaded follows a DataContext change.
            if (ReferenceEquals(_workspaceVm, vm))
                return;

            if (_workspaceVm != null)
                _workspaceVm.PropertyChanged -= WorkspaceVm_PropertyChanged;

            _workspaceVm = vm;

            if (_workspaceVm != null)
            {
                _workspaceVm.PropertyChanged += WorkspaceVm_PropertyChanged;
                // Snap to the new view model's state so a freshly attached view shows the panel
                // already open or closed, with no slide-in.
                SyncWorkspaceState(_workspaceVm.IsWorkspaceOpen, animate: false);
            }
            else
            {
                SyncWorkspaceState(false, animate: false);
            }
        }

        private void WorkspaceVm_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only IsWorkspaceOpen matters, compared ordinally; a null PropertyName does not match
            // and is ignored.
            if (!string.Equals(e.PropertyName, nameof(MemberListViewModel.IsWorkspaceOpen), StringComparison.Ordinal))
                return;

            // Invoke runs the update on the UI thread, which owns the panel, and blocks the
            // raising thread until it finishes.
            Dispatcher.Invoke(() =>
            {
                // Reads the current value rather than trusting sender; a view model detached in
                // the meantime counts as closed.
                var isOpen = _workspaceVm?.IsWorkspaceOpen ?? false;
                SyncWorkspaceState(isOpen, animate: true);
            });
        }

        private void SyncWorkspaceState(bool isOpen, bool animate)
        {
            if (isOpen)
            {
                if (animate)
                    AnimateWorkspaceOpen();
                else
                    ShowWorkspaceImmediately();
                return;
            }

            if (animate)
                AnimateWorkspaceClose();
            else
                HideWorkspaceImmediately();
        }

        private void ShowWorkspaceImmediately()
        {
            // A running storyboard would otherwise keep overriding the local values set below.
            StopWorkspaceStoryboard();
            WorkspacePanel.Visibility = Visibility.Visible;
            WorkspacePanel.Opacity = 1;
            WorkspacePanel.Width = WorkspaceOpenWidth;
            GetWorkspaceTransform().X = 0;
        }

        private void HideWorkspaceImmediately()
        {
            StopWorkspaceStoryboard();
            WorkspacePanel.Visibility = Visibility.Collapsed;
            WorkspacePanel.Opacity = 0;
            WorkspacePanel.Width = 0;
            // The offset is reset so a later open animation begins from the closed position.
            GetWorkspaceTransform().X = WorkspaceClosedOffset;
        }

        /// <summary>
        /// Slide and fade always restart from the closed position (offset 28, opacity 0), but width
        /// starts from the panel's current width. For example, a close interrupted at width 180
        /// reopens by growing 180 to 500 over 240 ms while sliding 28 to 0 and fading 0 to 1.
        /// </summary>
        private void AnimateWorkspaceOpen()
        {
            StopWorkspaceStoryboard();
            WorkspacePanel.Visibility = Visibility.Visible;

            var transform = GetWorkspaceTransform();
            // These local values match the animations' From values, so the first frame does not
            // jump.
            transform.X = WorkspaceClosedOffset;
            WorkspacePanel.Opacity = 0;

            var duration = new Duration(TimeSpan.FromMilliseconds(240));
            var ease = new CubicEase { EasingMode = EasingMode.EaseOut };

            // Width is read after the old storyboard is stopped, which keeps its current width as
            // the local one, so the animation starts from where the panel is.
            var widthAnimation = new DoubleAnimation
            {
                From = WorkspacePanel.Width,
                To = WorkspaceOpenWidth,
                Duration = duration,
                EasingFunction = ease
            };
            Storyboard.SetTarget(widthAnimation, WorkspacePanel);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(FrameworkElement.WidthProperty));

            var slideAnimation = new DoubleAnimation
            {
                From = WorkspaceClosedOffset,
                To = 0,
                Duration = duration,
                EasingFunction = ease
            };
            Storyboard.SetTarget(slideAnimation, WorkspacePanel);
            // This path needs RenderTransform to be a TranslateTransform, which
            // GetWorkspaceTransform ensured above.
            Storyboard.SetTargetProperty(slideAnimation, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));

            var fadeAnimation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = duration
            };
            Storyboard.SetTarget(fadeAnimation, WorkspacePanel);
            Storyboard.SetTargetProperty(fadeAnimation, new PropertyPath(OpacityProperty));

            var storyboard = new Storyboard();
            storyboard.Children.Add(widthAnimation);
            storyboard.Children.Add(slideAnimation);
            storyboard.Children.Add(fadeAnimation);
            // The end values are also written as local values, so the panel keeps this state once
            // the storyboard is later stopped.
            storyboard.Completed += (_, _) =>
            {
                WorkspacePanel.Width = WorkspaceOpenWidth;
                WorkspacePanel.Opacity = 1;
                transform.X = 0;
            };
            // Tracked so the next sync can stop it first.
            _workspaceStoryboard = storyboard;
            storyboard.Begin();
        }

        private void AnimateWorkspaceClose()
        {
            // Already collapsed with no width, so there is nothing to animate; snapping also stops
            // any tracked storyboard.
            if (WorkspacePanel.Visibility != Visibility.Visible && WorkspacePanel.Width <= 0)
            {
                HideWorkspaceImmediately();
                return;
            }

            // Here all three From values come from the panel's state after stopping. A close that
            // interrupts an open at width 300, offset 10 and opacity 0.6 moves from those toward
            // 0, 28 and 0 over 210 ms.
            StopWorkspaceStoryboard();
            var transform = GetWorkspaceTransform();
            var duration = new Duration(TimeSpan.FromMilliseconds(210));
            var ease = new CubicEase { EasingMode = EasingMode.EaseIn };

            var widthAnimation = new DoubleAnimation
            {
                From = WorkspacePanel.Width,
                To = 0,
                Duration = duration,
                EasingFunction = ease
            };
            Storyboard.SetTarget(widthAnimation, WorkspacePanel);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(FrameworkElement.WidthProperty));

            var slideAnimation = new DoubleAnimation
            {
                From = transform.X,
                To = WorkspaceClosedOffset,
                Duration = duration,
                EasingFunction = ease
            };
            Storyboard.SetTarget(slideAnimation, WorkspacePanel);
            Storyboard.SetTargetProperty(slideAnimation, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));

            var fadeAnimation = new DoubleAnimation
            {
                From = WorkspacePanel.Opacity,
                To = 0,
                Duration = duration
            };
            Storyboard.SetTarget(fadeAnimation, WorkspacePanel);
            Storyboard.SetTargetProperty(fadeAnimation, new PropertyPath(OpacityProperty));

            var storyboard = new Storyboard();
            storyboard.Children.Add(widthAnimation);
            storyboard.Children.Add(slideAnimation);
            storyboard.Children.Add(fadeAnimation);
            // Visibility collapses only at the end, so the panel stays rendered while it shrinks
            // and fades.
            storyboard.Completed += (_, _) =>
            {
                WorkspacePanel.Width = 0;
                WorkspacePanel.Visibility = Visibility.Collapsed;
                WorkspacePanel.Opacity = 0;
                transform.X = WorkspaceClosedOffset;
            };
            _workspaceStoryboard = storyboard;
            storyboard.Begin();
        }

        private TranslateTransform GetWorkspaceTransform()
        {
            // Reuses an existing TranslateTransform; any other RenderTransform is replaced by a
            // new one at the closed offset.
            if (WorkspacePanel.RenderTransform is TranslateTransform existing)
                return existing;

            var transform = new TranslateTransform(WorkspaceClosedOffset, 0);
            WorkspacePanel.RenderTransform = transform;
            return transform;
        }

        private void StopWorkspaceStoryboard()
        {
            if (_workspaceStoryboard == null)
                return;

            // The current animated values become local ones, so a new animation starts where this
            // one stopped instead of from stale local values.
            var transform = GetWorkspaceTransform();
            var width = WorkspacePanel.Width;
            var opacity = WorkspacePanel.Opacity;
            var offset = transform.X;
            // The reads above must come before Stop, which drops the animated values and exposes
            // the older local ones.
            _workspaceStoryboard.Stop();
            _workspaceStoryboard = null;
            WorkspacePanel.Width = width;
            WorkspacePanel.Opacity = opacity;
            transform.X = offset;
        }

        private void MembersGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection is cleared at once, so rows never stay selected; setting null raises this
            // event again, and this guard returns on it.
            if (sender is not DataGrid grid || grid.SelectedItem == null)
                return;

            grid.SelectedItem = null;
        }

        private void MembersGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Vm == null)
                return;

            // OriginalSource is the element actually hit, such as a text block inside a cell.
            if (e.OriginalSource is not DependencyObject source)
                return;

            // Double-clicks on headers or empty space find no row holding a Member and are
            // ignored.
            var row = FindAncestor<DataGridRow>(source);
            if (row?.DataContext is not Member member)
                return;

            Vm.OpenProfile(member);
            e.Handled = true;
        }

        /// <summary>
        /// Walks the visual tree upward, checking child itself first, and returns null if no
        /// element of type T is found.
        /// </summary>
        private static T? FindAncestor<T>(DependencyObject? child)
            where T : DependencyObject
        {
            while (child != null)
            {
                if (child is T match)
                    return match;

                child = VisualTreeHelper.GetParent(child);
            }

            return null;
        }

        private void RowMenuIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is not FrameworkElement element || element.DataContext is not Member member || Vm == null)
                return;

            // A new menu is built on each click, so the Renew item reflects this member's state at
            // that moment.
            var menu = new ContextMenu();
            var viewProfileItem = new MenuItem { Header = "View Profile" };
            viewProfileItem.Click += (_, __) => Vm.OpenProfile(member);
            // CanRenewMember sets both IsEnabled and the tooltip, so a disabled item still shows a
            // reason.
            var renewItem = new MenuItem
            {
                Header = "Renew",
                IsEnabled = Vm.CanRenewMember(member),
                ToolTip = Vm.CanRenewMember(member)
                    ? "Renew membership"
                    : "Renewal is available only in the last 7 days before expiry."
            };
            renewItem.Click += (_, __) => Vm.RenewMember(member);
            var editItem = new MenuItem { Header = "Edit" };
            editItem.Click += (_, __) => Vm.EditMember(member);
            var deleteItem = new MenuItem { Header = "Delete" };
            deleteItem.Click += (_, __) => Vm.DeleteMember(member);

            menu.Items.Add(viewProfileItem);
            menu.Items.Add(renewItem);
            menu.Items.Add(new Separator());
            menu.Items.Add(editItem);
            menu.Items.Add(deleteItem);
            // The menu opens at the clicked icon, and Handled keeps the click from reaching the
            // row beneath.
            menu.PlacementTarget = element;
            menu.IsOpen = true;
            e.Handled = true;
        }

        private void AddMemberActionComboBox_DropDownOpened(object sender, EventArgs e)
        {
            if (sender is not ComboBox combo)
                return;

            // Clearing the index when the list opens lets a pick of the already shown item (index
            // 0) still count as a change; the flag keeps the clear from running an action.
            _suppressAddActionSelection = true;
            combo.SelectedIndex = -1;
            _suppressAddActionSelection = false;
        }

        private void AddMemberActionComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Closing the list without a choice puts index 0 back, so the box reads "Add Member";
            // the closed box ignores this change.
            if (sender is ComboBox combo && combo.SelectedIndex < 0)
                combo.SelectedIndex = 0;
        }

        private void AddMemberActionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_suppressAddActionSelection || sender is not ComboBox combo || Vm == null)
                return;

            // Only choices made while the list is open count; index changes made with the list
            // closed are skipped.
            if (!combo.IsDropDownOpen || combo.SelectedIndex < 0)
                return;

            // Index 0 runs AddMemberCommand and index 1 runs AddExistingMemberCommand, each only
            // when CanExecute allows it; any other index returns without resetting.
            switch (combo.SelectedIndex)
            {
                case 0:
                    if (Vm.AddMemberCommand.CanExecute(null))
                        Vm.AddMemberCommand.Execute(null);
                    break;
                case 1:
                    if (Vm.AddExistingMemberCommand.CanExecute(null))
                        Vm.AddExistingMemberCommand.Execute(null);
                    break;
                default:
                    return;
            }

            // After the action, the list closes and the box returns to index 0 under the flag, so
            // the reset does not run the add command again.
            _suppressAddActionSelection = true;
            combo.IsDropDownOpen = false;
            combo.SelectedIndex = 0;
            _suppressAddActionSelection = false;
            e.Handled = true;
        }
    }
}
