/*
 * Slides the plan workspace panel in and out as the bound PlansViewModel's IsWorkspaceOpen
 * changes. One view model is subscribed at a time, and its PropertyChanged handler moves when the
 * data context changes or the control loads and unloads. Attaching snaps the panel to the current
 * state without animation. Later IsWorkspaceOpen changes run a storyboard that animates width,
 * horizontal offset and opacity together. Each transition stops the previous storyboard before
 * starting its own, so only one is kept.
 */
using GymManagement.App.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GymManagement.App.Views
{
    public partial class PlansView : UserControl
    {
        private const double WorkspaceOpenWidth = 500;
        /// <summary>
        /// Horizontal shift of the panel when closed; the open slide starts here and the close
        /// slide ends here.
        /// </summary>
        private const double WorkspaceClosedOffset = 28;

        /// <summary>
        /// Storyboard of the last started transition, kept so the next transition or an unload can
        /// stop it; null when none is kept.
        /// </summary>
        private Storyboard? _workspaceStoryboard;
        /// <summary>
        /// View model whose PropertyChanged this control is subscribed to, kept so the handler can
        /// be removed later.
        /// </summary>
        private PlansViewModel? _workspaceVm;

        public PlansView()
        {
            InitializeComponent();

            Loaded += PlansView_Loaded;
            Unloaded += PlansView_Unloaded;
            DataContextChanged += PlansView_DataContextChanged;
        }

        private void PlansView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unloaded detaches the view model, so a later load must reattach it.
            AttachWorkspaceVm(DataContext as PlansViewModel);
        }

        private void PlansView_Unloaded(object sender, RoutedEventArgs e)
        {
            AttachWorkspaceVm(null);
            StopWorkspaceStoryboard();
        }

        private void PlansView_DataContextChanged(
            object sender,
            DependencyPropertyChangedEventArgs e)
        {
            AttachWorkspaceVm(e.NewValue as PlansViewModel);
        }

        private void AttachWorkspaceVm(PlansViewModel? vm)
        {
            // Loaded and DataContextChanged can both report the same view model; returning here
            // keeps the handler from being subscribed twice.
            if (ReferenceEquals(_workspaceVm, vm))
                return;

            // Unsubscribe the old view model before replacing it, so it no longer drives this
            // control.
            if (_workspaceVm is not null)
                _workspaceVm.PropertyChanged -= WorkspaceVm_PropertyChanged;

            _workspaceVm = vm;

            if (_workspaceVm is not null)
            {
                _workspaceVm.PropertyChanged += WorkspaceVm_PropertyChanged;
                SyncWorkspaceState(_workspaceVm.IsWorkspaceOpen, animate: false);
            }
            else
            {
                SyncWorkspaceState(false, animate: false);
            }
        }

        private void WorkspaceVm_PropertyChanged(
            object? sender,
            PropertyChangedEventArgs e)
        {
            // Only IsWorkspaceOpen matters. A null or empty property name, which signals that all
            // properties changed, is also ignored here.
            if (!string.Equals(
                e.PropertyName,
                nameof(PlansViewModel.IsWorkspaceOpen),
                StringComparison.Ordinal))
            {
                return;
            }

            // Marshals the update to the UI thread and reads the value from the currently attached
            // view model. If that view model was detached in the meantime, the panel animates
            // closed.
            Dispatcher.Invoke(() =>
            {
                var isOpen = _workspaceVm?.IsWorkspaceOpen ?? false;
                SyncWorkspaceState(isOpen, animate: true);
            });
        }

        /// <summary>
        /// Animation is used only for changes while a view model is attached; attaching and
        /// detaching snap straight to the end state.
        /// </summary>
        private void SyncWorkspaceState(bool isOpen, bool animate)
        {
            if (isOpen)
            {
                if (animate) AnimateWorkspaceOpen();
                else ShowWorkspaceImmediately();
            }
            else
            {
                if (animate) AnimateWorkspaceClose();
                else HideWorkspaceImmediately();
            }
        }

        private void ShowWorkspaceImmediately()
        {
            // Stopping first keeps a running storyboard from overriding the values set below.
            StopWorkspaceStoryboard();
            WorkspacePanel.Visibility = Visibility.Visible;
            WorkspacePanel.Opacity = 1d;
            WorkspacePanel.Width = WorkspaceOpenWidth;
            GetWorkspaceTransform().X = 0d;
        }

        private void HideWorkspaceImmediately()
        {
            StopWorkspaceStoryboard();
            WorkspacePanel.Visibility = Visibility.Collapsed;
            WorkspacePanel.Opacity = 0d;
            WorkspacePanel.Width = 0d;
            GetWorkspaceTransform().X = WorkspaceClosedOffset;
        }

        private void AnimateWorkspaceOpen()
        {
            StopWorkspaceStoryboard();

            WorkspacePanel.Visibility = Visibility.Visible;

            var transform = GetWorkspaceTransform();
            // Slide and fade always start from the closed position, while width starts from
            // whatever Width reads after the stop above. A Width of 120 grows to 500 over 240 ms,
            // while the offset jumps to 28 and the opacity to 0.
            transform.X = WorkspaceClosedOffset;
            WorkspacePanel.Opacity = 0d;

            var duration = new Duration(TimeSpan.FromMilliseconds(240));
            var easing = new CubicEase { EasingMode = EasingMode.EaseOut };

            var widthAnimation = new DoubleAnimation
            {
                From = WorkspacePanel.Width,
                To = WorkspaceOpenWidth,
                Duration = duration,
                EasingFunction = easing
            };
            Storyboard.SetTarget(widthAnimation, WorkspacePanel);
            Storyboard.SetTargetProperty(
                widthAnimation,
                new PropertyPath(FrameworkElement.WidthProperty));

            var slideAnimation = new DoubleAnimation
            {
                From = WorkspaceClosedOffset,
                To = 0d,
                Duration = duration,
                EasingFunction = easing
            };
            Storyboard.SetTarget(slideAnimation, WorkspacePanel);
            Storyboard.SetTargetProperty(
                slideAnimation,
                new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));

            // The fade has no easing, so opacity changes linearly while width and slide ease out.
            var fadeAnimation = new DoubleAnimation
            {
                From = 0d,
                To = 1d,
                Duration = duration
            };
            Storyboard.SetTarget(fadeAnimation, WorkspacePanel);
            Storyboard.SetTargetProperty(
                fadeAnimation,
                new PropertyPath(UIElement.OpacityProperty));

            var storyboard = new Storyboard();
            storyboard.Children.Add(widthAnimation);
            storyboard.Children.Add(slideAnimation);
            storyboard.Children.Add(fadeAnimation);

            // Writes the end values as the panel's own values so it keeps them once the storyboard
            // no longer holds these properties.
            storyboard.Completed += (_, _) =>
            {
                WorkspacePanel.Width = WorkspaceOpenWidth;
                WorkspacePanel.Opacity = 1d;
                transform.X = 0d;
            };

            // Stored before Begin so that a later transition or an unload can stop it.
            _workspaceStoryboard = storyboard;
            storyboard.Begin();
        }

        private void AnimateWorkspaceClose()
        {
            // The panel is already collapsed with no width, so there is nothing to animate; this
            // just enforces the hidden values.
            if (WorkspacePanel.Visibility != Visibility.Visible &&
                WorkspacePanel.Width <= 0d)
            {
                HideWorkspaceImmediately();
                return;
            }

            StopWorkspaceStoryboard();

            var transform = GetWorkspaceTransform();
            var duration = new Duration(TimeSpan.FromMilliseconds(210));
            // Closing is shorter than opening (210 ms against 240 ms) and eases in, speeding up
            // toward the hidden state.
            var easing = new CubicEase { EasingMode = EasingMode.EaseIn };

            var widthAnimation = new DoubleAnimation
            {
                From = WorkspacePanel.Width,
                To = 0d,
                Duration = duration,
                EasingFunction = easing
            };
            Storyboard.SetTarget(widthAnimation, WorkspacePanel);
            Storyboard.SetTargetProperty(
                widthAnimation,
                new PropertyPath(FrameworkElement.WidthProperty));

            // Unlike opening, every close animation starts from the panel's current values rather
            // than fixed ones.
            var slideAnimation = new DoubleAnimation
            {
                From = transform.X,
                To = WorkspaceClosedOffset,
                Duration = duration,
                EasingFunction = easing
            };
            Storyboard.SetTarget(slideAnimation, WorkspacePanel);
            Storyboard.SetTargetProperty(
                slideAnimation,
                new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.X)"));

            var fadeAnimation = new DoubleAnimation
            {
                From = WorkspacePanel.Opacity,
                To = 0d,
                Duration = duration
            };
            Storyboard.SetTarget(fadeAnimation, WorkspacePanel);
            Storyboard.SetTargetProperty(
                fadeAnimation,
                new PropertyPath(UIElement.OpacityProperty));

            var storyboard = new Storyboard();
            storyboard.Children.Add(widthAnimation);
            storyboard.Children.Add(slideAnimation);
            storyboard.Children.Add(fadeAnimation);

            // Collapses the panel only after the animation ends, so the shrink and fade stay
            // visible; the end values are written as the panel's own values.
            storyboard.Completed += (_, _) =>
            {
                WorkspacePanel.Width = 0d;
                WorkspacePanel.Visibility = Visibility.Collapsed;
                WorkspacePanel.Opacity = 0d;
                transform.X = WorkspaceClosedOffset;
            };

            _workspaceStoryboard = storyboard;
            storyboard.Begin();
        }

        private TranslateTransform GetWorkspaceTransform()
        {
            // The slide animations target RenderTransform as a TranslateTransform, so one must be
            // in place before a storyboard begins.
            if (WorkspacePanel.RenderTransform is TranslateTransform translateTransform)
                return translateTransform;

            // Any other transform is replaced by a translation at the closed offset.
            translateTransform = new TranslateTransform(WorkspaceClosedOffset, 0d);
            WorkspacePanel.RenderTransform = translateTransform;
            return translateTransform;
        }

        private void StopWorkspaceStoryboard()
        {
            if (_workspaceStoryboard is null) return;
            _workspaceStoryboard.Stop();
            _workspaceStoryboard = null;
        }
    }
}
