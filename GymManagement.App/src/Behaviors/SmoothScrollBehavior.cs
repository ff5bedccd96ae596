/*
 * Animates mouse-wheel scrolling for ScrollViewers, and for DataGrids through the first
 * ScrollViewer in their visual tree, when the attached IsEnabled property is set. Enabling a
 * viewer stores a private ScrollState in a hidden attached property and hooks PreviewMouseWheel.
 * Each wheel event is taken by the ScrollViewer nearest its source. That viewer computes a clamped
 * target offset and animates a ScrollState property whose change callback calls
 * ScrollToVerticalOffset or ScrollToHorizontalOffset. If that viewer cannot move, enabled
 * enclosing viewers are tried outward. Unloading drops the state, and the next Loaded attaches
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GymManagement.App.Behaviors;

public static class SmoothScrollBehavior
{
    /// <summary>
    /// Standard wheel notch size; deltas are divided by it so one 120-unit notch counts as one
    /// step.
    /// </summary>
    private const double MouseWheelDelta = 120;
    private const double WheelStepMultiplier = 1.15;
    /// <summary>
    /// Base distance per notch before the multiplier, so one notch moves 48 * 1.15 = 55.2 pixels.
    /// </summary>
    private const double WheelStepPixels = 48;
    /// <summary>
    /// Pixel tolerance: a range or move of half a pixel or less counts as no room to scroll, which
    /// is what sends the wheel on to an outer viewer.
    /// </summary>
    private const double Epsilon = 0.5;
    /// <summary>
    /// Wheel input on an axis within this time of the previous input on that axis builds on the
    /// pending target instead of the current offset.
    /// </summary>
    private static readonly TimeSpan MergeWindow = TimeSpan.FromMilliseconds(220);
    private static readonly Duration ScrollDuration = new(TimeSpan.FromMilliseconds(160));
    /// <summary>
    /// Ease-out makes each step start fast and settle gently at its target.
    /// </summary>
    private static readonly IEasingFunction ScrollEasing = new CubicEase { EasingMode = EasingMode.EaseOut };

    /// <summary>
    /// Setting this on a ScrollViewer or DataGrid attaches or detaches the behavior; on any other
    /// element type it has no effect.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached(
            "IsEnabled",
            typeof(bool),
            typeof(SmoothScrollBehavior),
            new PropertyMetadata(false, OnIsEnabledChanged));

    /// <summary>
    /// Non-null exactly while a viewer is attached, which is how attach and detach detect repeated
    /// calls.
    /// </summary>
    private static readonly DependencyProperty ScrollStateProperty =
        DependencyProperty.RegisterAttached(
            "ScrollState",
            typeof(ScrollState),
            typeof(SmoothScrollBehavior),
            new PropertyMetadata(null));

    /// <summary>
    /// Marks DataGrids whose Loaded and Unloaded handlers are subscribed, so enabling twice does
    /// not subscribe twice.
    /// </summary>
    private static readonly DependencyProperty DataGridHookedProperty =
        DependencyProperty.RegisterAttached(
            "DataGridHooked",
            typeof(bool),
            typeof(SmoothScrollBehavior),
            new PropertyMetadata(false));

    public static bool GetIsEnabled(DependencyObject obj)
    {
        return (bool)obj.GetValue(IsEnabledProperty);
    }

    public static void SetIsEnabled(DependencyObject obj, bool value)
    {
        obj.SetValue(IsEnabledProperty, value);
    }

    private static ScrollState? GetScrollState(DependencyObject obj)
    {
        return (ScrollState?)obj.GetValue(ScrollStateProperty);
    }

    private static void SetScrollState(DependencyObject obj, ScrollState? value)
    {
        obj.SetValue(ScrollStateProperty, value);
    }

    private static bool GetDataGridHooked(DependencyObject obj)
    {
        return (bool)obj.GetValue(DataGridHookedProperty);
    }

    private static void SetDataGridHooked(DependencyObject obj, bool value)
    {
        obj.SetValue(DataGridHookedProperty, value);
    }

    private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var enabled = e.NewValue is bool newValue && newValue;

        if (d is ScrollViewer scrollViewer)
        {
            if (enabled)
                AttachScrollViewer(scrollViewer);
            else
                DetachScrollViewer(scrollViewer);

            return;
        }

        if (d is DataGrid dataGrid)
        {
            if (enabled)
                AttachDataGrid(dataGrid);
            else
                DetachDataGrid(dataGrid);
        }
    }

    /// <summary>
    /// The grid's template may not be applied yet, so the inner ScrollViewer is enabled on Loaded,
    /// and at once if the grid is already loaded.
    /// </summary>
    private static void AttachDataGrid(DataGrid dataGrid)
    {
        if (GetDataGridHooked(dataGrid))
            return;

        dataGrid.Loaded += OnDataGridLoaded;
        dataGrid.Unloaded += OnDataGridUnloaded;
        SetDataGridHooked(dataGrid, true);

        if (dataGrid.IsLoaded)
            EnsureDataGridScrollViewerEnabled(dataGrid);
    }

    /// <summary>
    /// Removes the grid's handlers and clears the flag so a later enable subscribes again.
    /// </summary>
    private static void DetachDataGrid(DataGrid dataGrid)
    {
        if (!GetDataGridHooked(dataGrid))
            return;

        dataGrid.Loaded -= OnDataGridLoaded;
        dataGrid.Unloaded -= OnDataGridUnloaded;
        SetDataGridHooked(dataGrid, false);
    }

    private static void OnDataGridLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is DataGrid dataGrid)
            EnsureDataGridScrollViewerEnabled(dataGrid);
    }

    private static void OnDataGridUnloaded(object sender, RoutedEventArgs e)
    {
        // The inner ScrollViewer detaches itself through its own Unloaded handler.
    }

    /// <summary>
    /// Setting IsEnabled on the found viewer goes through OnIsEnabledChanged to AttachScrollViewer;
    /// nothing happens if no viewer exists yet.
    /// </summary>
    private static void EnsureDataGridScrollViewerEnabled(DataGrid dataGrid)
    {
        var scrollViewer = FindDescendant<ScrollViewer>(dataGrid);
        if (scrollViewer is not null)
            SetIsEnabled(scrollViewer, true);
    }

    /// <summary>
    /// Seeds both animated and target offsets with the viewer's current position so the first
    /// animation and the first merge start from where the viewer is.
    /// </summary>
    private static void AttachScrollViewer(ScrollViewer scrollViewer)
    {
        if (GetScrollState(scrollViewer) is not null)
            return;

        var state = new ScrollState(scrollViewer)
        {
            AnimatedVerticalOffset = scrollViewer.VerticalOffset,
            AnimatedHorizontalOffset = scrollViewer.HorizontalOffset,
            TargetVerticalOffset = scrollViewer.VerticalOffset,
            TargetHorizontalOffset = scrollViewer.HorizontalOffset
        };

        SetScrollState(scrollViewer, state);
        scrollViewer.PreviewMouseWheel += OnScrollViewerPreviewMouseWheel;
        scrollViewer.Unloaded += OnScrollViewerUnloaded;
    }

    private static void DetachScrollViewer(ScrollViewer scrollViewer)
    {
        var state = GetScrollState(scrollViewer);
        if (state is null)
            return;

        scrollViewer.PreviewMouseWheel -= OnScrollViewerPreviewMouseWheel;
        scrollViewer.Unloaded -= OnScrollViewerUnloaded;
        // The current offsets become the base values, so clearing the animations leaves the viewer
        // where it is instead of reverting it to the offsets seeded at attach time.
        state.AnimatedVerticalOffset = state.AnimatedVerticalOffset;
        state.AnimatedHorizontalOffset = state.AnimatedHorizontalOffset;
        // Passing null removes any animation running on the property.
        state.BeginAnimation(ScrollState.AnimatedVerticalOffsetProperty, null);
        state.BeginAnimation(ScrollState.AnimatedHorizontalOffsetProperty, null);
        SetScrollState(scrollViewer, null);
    }

    private static void OnScrollViewerUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not ScrollViewer scrollViewer)
            return;

        DetachScrollViewer(scrollViewer);
        // IsEnabled stays true, so the viewer attaches again when it is loaded again.
        scrollViewer.Loaded += OnScrollViewerLoaded;
    }

    /// <summary>
    /// The handler removes itself, so it runs once per unload, and it attaches only if IsEnabled
    /// was not cleared in the meantime.
    /// </summary>
    private static void OnScrollViewerLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not ScrollViewer scrollViewer)
            return;

        scrollViewer.Loaded -= OnScrollViewerLoaded;
        if (GetIsEnabled(scrollViewer))
            AttachScrollViewer(scrollViewer);
    }

    /// <summary>
    /// PreviewMouseWheel tunnels from the outermost element inward, so enabled outer viewers see
    /// the event first; the nearest-viewer check in TrySmoothScroll makes them decline so the inner
    /// one can act.
    /// </summary>
    private static void OnScrollViewerPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (sender is not ScrollViewer scrollViewer)
            return;

        // The innermost element hit, which may be a non-visual content element; it decides which
        // viewer counts as nearest.
        var originalSource = e.OriginalSource as DependencyObject;

        // Smooth scroll the scrollviewer where the wheel originated first.
        // If that scrollviewer is already at its limit, forward the same wheel to the closest
        // enclosing scrollviewer so page-level scrolling still works after an inner list
        // reaches its end.
        if (TrySmoothScroll(scrollViewer, e.Delta, originalSource, false))
            e.Handled = true;
    }

    /// <summary>
    /// Returns true when this viewer or an enclosing one moved. Calls made for ancestors skip the
    /// nearest-viewer check, because the source then lies inside a deeper viewer.
    /// </summary>
    private static bool TrySmoothScroll(
        ScrollViewer scrollViewer,
        int wheelDelta,
        DependencyObject? source,
        bool bypassNearestScrollViewerCheck)
    {
        // Returning false here lets the ancestor walk pass over a disabled viewer to the ones
        // beyond it.
        if (!GetIsEnabled(scrollViewer))
            return false;

        if (!bypassNearestScrollViewerCheck && FindNearestScrollViewer(source) != scrollViewer)
            return false;

        // Creates the state when the viewer is enabled but not attached, such as between Unloaded
        // and Loaded; otherwise it returns at once.
        AttachScrollViewer(scrollViewer);
        var state = GetScrollState(scrollViewer);
        if (state is null)
            return false;

        var prefersHorizontal = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        var axis = ResolveAxis(scrollViewer, prefersHorizontal);

        if (TryScrollAxis(scrollViewer, state, wheelDelta, axis))
            return true;

        // Each ancestor gets the same delta; the first one that moves ends the walk.
        for (var ancestor = FindAncestorScrollViewer(scrollViewer);
             ancestor is not null;
             ancestor = FindAncestorScrollViewer(ancestor))
        {
            if (TrySmoothScroll(ancestor, wheelDelta, source, true))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false when the axis has no range or the clamped target does not move, so the caller
    /// can forward. Example, delta -120 at offset 0: distance 55.2, target 55.2; a second notch
    /// within 220 ms uses basis 55.2 and targets 110.4, clamped to 100 if ScrollableHeight is 100;
    /// a third gives basis 100 and target 100, so false.
    /// </summary>
    private static bool TryScrollAxis(ScrollViewer scrollViewer, ScrollState state, int wheelDelta, ScrollAxis axis)
    {
        var now = DateTime.UtcNow;
        // Positive deltas give negative distances, moving the offset toward 0.
        var distance = -wheelDelta / MouseWheelDelta * WheelStepPixels * WheelStepMultiplier;

        // Only a zero delta gives zero distance.
        if (Math.Abs(distance) <= double.Epsilon)
            return false;

        var scrollableSize = axis == ScrollAxis.Vertical
            ? scrollViewer.ScrollableHeight
            : scrollViewer.ScrollableWidth;

        if (scrollableSize <= Epsilon)
            return false;

        var currentOffset = axis == ScrollAxis.Vertical
            ? scrollViewer.VerticalOffset
            : scrollViewer.HorizontalOffset;
        var previousTarget = axis == ScrollAxis.Vertical
            ? state.TargetVerticalOffset
            : state.TargetHorizontalOffset;
        var lastInputUtc = axis == ScrollAxis.Vertical
            ? state.LastVerticalInputUtc
            : state.LastHorizontalInputUtc;

        // Repeated wheel clicks inside the merge window build on the queued target so every click
        // lands one wheel step beyond the previous one.
        var basis = now - lastInputUtc <= MergeWindow ? previousTarget : currentOffset;
        // The stored target can lie outside the current range if the content size changed after it
        // was set.
        basis = Clamp(basis, 0, scrollableSize);

        var target = Clamp(basis + distance, 0, scrollableSize);
        if (Math.Abs(target - basis) <= Epsilon)
            return false;

        if (axis == ScrollAxis.Vertical)
        {
            // Target and timestamp are saved so the next wheel event in the merge window builds on
            // this target.
            state.TargetVerticalOffset = target;
            state.LastVerticalInputUtc = now;
            AnimateOffset(state, ScrollState.AnimatedVerticalOffsetProperty, currentOffset, target);
        }
        else
        {
            state.TargetHorizontalOffset = target;
            state.LastHorizontalInputUtc = now;
            AnimateOffset(state, ScrollState.AnimatedHorizontalOffsetProperty, currentOffset, target);
        }

        return true;
    }

    /// <summary>
    /// The animation starts from the viewer's actual offset, not the old target, so replacing an
    /// animation still running does not jump; SnapshotAndReplace takes over from the running
    /// animation's current value.
    /// </summary>
    private static void AnimateOffset(ScrollState state, DependencyProperty property, double currentOffset, double targetOffset)
    {
        var animation = new DoubleAnimation
        {
            From = currentOffset,
            To = targetOffset,
            Duration = ScrollDuration,
            EasingFunction = ScrollEasing
        };

        state.BeginAnimation(property, animation, HandoffBehavior.SnapshotAndReplace);
    }

    /// <summary>
    /// Without Shift, vertical wins when there is vertical range; a viewer that only overflows
    /// sideways scrolls sideways with the plain wheel.
    /// </summary>
    private static ScrollAxis ResolveAxis(ScrollViewer scrollViewer, bool prefersHorizontal)
    {
        if (prefersHorizontal)
            return ScrollAxis.Horizontal;

        if (scrollViewer.ScrollableHeight > Epsilon)
            return ScrollAxis.Vertical;

        return ScrollAxis.Horizontal;
    }

    /// <summary>
    /// Includes start itself, so a source that is a ScrollViewer is its own nearest viewer.
    /// </summary>
    private static ScrollViewer? FindNearestScrollViewer(DependencyObject? start)
    {
        for (var current = start; current is not null; current = GetParent(current))
        {
            if (current is ScrollViewer scrollViewer)
                return scrollViewer;
        }

        return null;
    }

    /// <summary>
    /// Starts at the parent, skipping start itself.
    /// </summary>
    private static ScrollViewer? FindAncestorScrollViewer(DependencyObject? start)
    {
        for (var current = GetParent(start); current is not null; current = GetParent(current))
        {
            if (current is ScrollViewer scrollViewer)
                return scrollViewer;
        }

        return null;
    }

    /// <summary>
    /// VisualTreeHelper.GetParent accepts only visuals, so content elements outside the visual tree
    /// are walked through their logical Parent; any other node ends the walk.
    /// </summary>
    private static DependencyObject? GetParent(DependencyObject? node) =>
        node switch
        {
            Visual or System.Windows.Media.Media3D.Visual3D =>
                VisualTreeHelper.GetParent(node),
            FrameworkContentElement fce =>
                fce.Parent,
            _ => null
        };

    /// <summary>
    /// Depth-first pre-order search that returns the first T found, or null.
    /// </summary>
    private static T? FindDescendant<T>(DependencyObject root) where T : DependencyObject
    {
        var childCount = VisualTreeHelper.GetChildrenCount(root);

        for (var i = 0; i < childCount; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);

            if (child is T typed)
                return typed;

            var nested = FindDescendant<T>(child);
            if (nested is not null)
                return nested;
        }

        return null;
    }

    private static double Clamp(double value, double min, double max)
    {
        return Math.Max(min, Math.Min(max, value));
    }

    private enum ScrollAxis
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// Derives from Animatable so BeginAnimation can drive the two offset properties, whose change
    /// callbacks move the owning viewer. The target offsets and timestamps are plain properties
    /// used only for merging wheel input.
    /// </summary>
    private sealed class ScrollState : Animatable
    {
        public static readonly DependencyProperty AnimatedVerticalOffsetProperty =
            DependencyProperty.Register(
                nameof(AnimatedVerticalOffset),
                typeof(double),
                typeof(ScrollState),
                new PropertyMetadata(0d, OnAnimatedVerticalOffsetChanged));

        public static readonly DependencyProperty AnimatedHorizontalOffsetProperty =
            DependencyProperty.Register(
                nameof(AnimatedHorizontalOffset),
                typeof(double),
                typeof(ScrollState),
                new PropertyMetadata(0d, OnAnimatedHorizontalOffsetChanged));

        private readonly ScrollViewer _owner;

        public ScrollState(ScrollViewer owner)
        {
            _owner = owner;
        }

        public double AnimatedVerticalOffset
        {
            get => (double)GetValue(AnimatedVerticalOffsetProperty);
            set => SetValue(AnimatedVerticalOffsetProperty, value);
        }

        public double AnimatedHorizontalOffset
        {
            get => (double)GetValue(AnimatedHorizontalOffsetProperty);
            set => SetValue(AnimatedHorizontalOffsetProperty, value);
        }

        public double TargetVerticalOffset { get; set; }

        public double TargetHorizontalOffset { get; set; }

        /// <summary>
        /// MinValue puts the first wheel event outside the merge window, so it starts from the
        /// current offset.
        /// </summary>
        public DateTime LastVerticalInputUtc { get; set; } = DateTime.MinValue;

        public DateTime LastHorizontalInputUtc { get; set; } = DateTime.MinValue;

        private static void OnAnimatedVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ScrollState state && e.NewValue is double offset)
                state._owner.ScrollToVerticalOffset(offset);
        }

        private static void OnAnimatedHorizontalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ScrollState state && e.NewValue is double offset)
                state._owner.ScrollToHorizontalOffset(offset);
        }

        /// <summary>
        /// Freezable requires this factory; a clone shares the same owner viewer.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new ScrollState(_owner);
        }
    }
}
