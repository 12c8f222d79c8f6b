/*
 * Runs the slide-out panel window from opening to parking. Open places the window at the
 * placement's physical rectangle with SetWindowPos and slides SlideTransform from the off-edge
 * offset to zero, and Close slides it back before ParkHidden hides it. A shared set of flags
 * decides when losing focus may close the panel: _suppressClose is raised by dialogs, file drags,
 * tile reordering and edge resizing, and _animatingClose and _openGen keep a late close animation
 * from hiding a newer open. A press on a tile that then moves past the system drag threshold
 * starts a reorder: the item moves within its group, displaced tiles glide with a FLIP
 * translation, and a popup ghost follows the pointer. The resize grip sizes the window from the
 * cursor in physical pixels and reports a size ratio on release, while the key handlers move focus
 * to the nearest tile in a direction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SolneRo.Models;
using SolneRo.Services;
using SolneRo.ViewModels;

namespace SolneRo.Views;

public partial class SliderWindow : Window
{
    /// <summary>
    /// Open and Close both use this duration, so sliding in and sliding out take the same 220 ms.
    /// </summary>
    private static readonly Duration SlideDuration = new(TimeSpan.FromMilliseconds(220));
    /// <summary>
    /// Passed to SetWindowPos as the insert-after handle, so each repositioning also puts the
    /// window in the topmost band.
    /// </summary>
    private static readonly IntPtr HWND_TOPMOST = new(-1);

    /// <summary>
    /// Logical open state. Close clears it at the very start, before its animation runs, so every
    /// later check treats a closing panel as already closed.
    /// </summary>
    private bool _isOpen;
    /// <summary>
    /// True only while an animated close runs. It blocks a second Close and stops OnDeactivated and
    /// the mouse-up wait from acting on a panel that is already leaving.
    /// </summary>
    private bool _animatingClose;
    /// <summary>
    /// Open increments this counter. Close captures its value so the close animation's completion
    /// can tell whether a newer Open happened in between.
    /// </summary>
    private int _openGen;
    /// <summary>
    /// Raised while an operation may take focus or capture away from the panel on purpose, so
    /// OnDeactivated does not close it. Every place that sets it clears it again in a finally block
    /// or an end handler.
    /// </summary>
    private bool _suppressClose;
    /// <summary>
    /// Drop and Close reset this to zero, so the next drag starts counting from a clean state.
    /// </summary>
    private int _dragEnterCount; // DragEnter/Leave는 자식까지 중첩 발화하니 카운트한다
    private bool _waitingOutsideMouseUp; // 클릭 영역 밖 눌림이 끝날 때까지 닫기 보류

    /// <summary>
    /// The slide start offset in DIPs, copied from the placement. Open animates it to 0 and Close
    /// animates from 0 back to it, on X when _horizontal is true and on Y otherwise.
    /// </summary>
    private double _fromOffset;
    private bool _horizontal;

    public bool IsOpen => _isOpen;
    /// <summary>
    /// Raised only after Close(true) has started, so handlers run while the panel is sliding away.
    /// </summary>
    public event Action? SettingsRequested;
    public event Action? UpdateRequested;

    /// <summary>
    /// A hard cast. A DataContext of another type throws here, and a null DataContext gives null,
    /// so the first member access fails.
    /// </summary>
    private SliderViewModel Vm => (SliderViewModel)DataContext;

    public SliderWindow()
    {
        InitializeComponent();
        // Starts at the same far-off coordinates that ParkHidden uses, so the first Show cannot
        // flash the window at a default position.
        Left = -32000;
        Top = -32000;
        Deactivated += OnDeactivated;
        PreviewKeyDown += Window_EscapeKey;
        // Both handlers are on the same PreviewKeyDown event. Escape is handled by the first one,
        // and arrows and Enter by the second.
        PreviewKeyDown += Window_PreviewKeyDown;
        ApplySearchMode(false);
    }

    /// <summary>
    /// In always-show mode the toggle button is hidden and the bar stays visible with no animation.
    /// Otherwise the bar collapses at once and the search text is cleared. The method can be called
    /// while the panel is open.
    /// </summary>
    public void ApplySearchMode(bool alwaysShow)
    {
        _alwaysShowSearch = alwaysShow;
        SearchBtn.Visibility = alwaysShow ? Visibility.Collapsed : Visibility.Visible;

        if (alwaysShow)
            ShowSearchBarImmediate();
        else
            HideSearchBarImmediate();
    }

    public void ApplyOpacity(double opacity)
    {
        // Applied to RootPanel rather than the window, because Open and ParkHidden overwrite the
        // window's own Opacity. The value is clamped, so 0.05 becomes 0.2 and 1.5 becomes 1.0.
        RootPanel.Opacity = Math.Clamp(opacity, 0.2, 1.0);
    }

    private void SearchToggle_Click(object sender, RoutedEventArgs e)
    {
        ToggleSearchBar();
    }

    private void ToggleSearchBar()
    {
        // 항상 표시 모드에서는 토글 불가
        if (_alwaysShowSearch) return;

        // The bar stays Visible for the whole close animation, so toggling during that animation
        // calls CloseSearchBar again, which restarts from the current height.
        if (SearchBar.Visibility == Visibility.Visible)
            CloseSearchBar();
        else
            OpenSearchBar();
    }

    private void OpenSearchBar()
    {
        // When the bar is already open, a second request only moves focus to the box and selects
        // its text.
        if (SearchBar.Visibility == Visibility.Visible)
        {
            SearchBox.Focus();
            SearchBox.SelectAll();
            return;
        }

        // Removing any running height animation first means a half-finished close animation no
        // longer controls Height before the bar is measured.
        SearchBar.BeginAnimation(FrameworkElement.HeightProperty, null);
        SearchBtn.Tag = "active";
        SearchBar.Opacity = 1;
        // Height NaN plus UpdateLayout lets the bar measure its natural height while it is still
        // Visible, before being snapped to 0 for the animation.
        SearchBar.Height = double.NaN;
        SearchBar.Visibility = Visibility.Visible;
        SearchBar.UpdateLayout();

        // If layout reports 0, for example when the window is not rendered yet, the bar uses a
        // fixed 54 DIP target so the animation still has a height to reach.
        var targetHeight = SearchBar.ActualHeight > 0 ? SearchBar.ActualHeight : 54.0;
        SearchBar.Height = 0;

        var dur = new Duration(TimeSpan.FromMilliseconds(200));
        var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
        var anim = new DoubleAnimation(0, targetHeight, dur) { EasingFunction = ease };
        anim.Completed += (_, _) =>
        {
            // 애니메이션 잔존 핀 제거 → 이후 Height 로컬 변경이 살아남도록
            SearchBar.BeginAnimation(FrameworkElement.HeightProperty, null);
            SearchBar.Height = double.NaN;
        };
        SearchBar.BeginAnimation(FrameworkElement.HeightProperty, anim);

        // Focus is deferred to Input priority, so it is applied after the bar becomes visible in
        // layout rather than to a collapsed element.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            SearchBox.Focus();
            Keyboard.Focus(SearchBox);
            SearchBox.SelectAll();
        }), System.Windows.Threading.DispatcherPriority.Input);
    }

    /// <summary>
    /// Closing animates from the height the bar shows right now. A bar halfway open at 30 DIP
    /// animates 30 to 0 instead of jumping to its full height first.
    /// </summary>
    private void CloseSearchBar()
    {
        if (SearchBar.Visibility != Visibility.Visible) return;

        SearchBtn.Tag = null;
        // The text is cleared before the animation starts, so the search filter is lifted at once
        // rather than after the bar has finished collapsing.
        Vm.SearchText = "";

        var currentHeight = SearchBar.ActualHeight > 0 ? SearchBar.ActualHeight : 54.0;
        SearchBar.BeginAnimation(FrameworkElement.HeightProperty, null);
        // The current height is pinned as a local value after the old animation is removed, so the
        // bar does not jump back to NaN or to an old target between the two animations.
        SearchBar.Height = currentHeight;

        var dur = new Duration(TimeSpan.FromMilliseconds(180));
        var ease = new CubicEase { EasingMode = EasingMode.EaseIn };
        var anim = new DoubleAnimation(currentHeight, 0, dur) { EasingFunction = ease };
        anim.Completed += (_, _) =>
        {
            // After collapsing, Height returns to NaN, so the next OpenSearchBar measures the
            // natural height again instead of reading a leftover 0.
            SearchBar.Visibility = Visibility.Collapsed;
            SearchBar.BeginAnimation(FrameworkElement.HeightProperty, null);
            SearchBar.Height = double.NaN;
        };
        SearchBar.BeginAnimation(FrameworkElement.HeightProperty, anim);
    }

    /// <summary>
    /// An instant variant with no animation, used by mode changes and by Open, where the bar must
    /// already be in its final state when the window appears.
    /// </summary>
    private void ShowSearchBarImmediate()
    {
        SearchBar.BeginAnimation(FrameworkElement.HeightProperty, null);
        SearchBar.Height = double.NaN;
        SearchBar.Visibility = Visibility.Visible;
        SearchBar.Opacity = 1;
        SearchBtn.Tag = null;
    }

    private void HideSearchBarImmediate()
    {
        SearchBar.BeginAnimation(FrameworkElement.HeightProperty, null);
        SearchBar.Height = double.NaN;
        SearchBar.Visibility = Visibility.Collapsed;
        SearchBar.Opacity = 1;
        SearchBtn.Tag = null;

        // Checks the type before using Vm, because the constructor calls this through
        // ApplySearchMode before this code has set any DataContext.
        if (DataContext is SliderViewModel)
            Vm.SearchText = "";
    }

    private void Window_EscapeKey(object sender, KeyEventArgs e)
    {
        // Escape is staged: in toggle mode the first press only closes an open search bar, and the
        // next press closes the panel.
        if (!_isOpen || e.Key != Key.Escape) return;

        // 검색줄이 열려 있으면 Esc는 검색줄을 먼저 닫는다 (항상 표시 모드 제외)
        if (!_alwaysShowSearch && SearchBar.Visibility == Visibility.Visible)
        {
            CloseSearchBar();
            e.Handled = true;
            return;
        }

        Close(true);
        e.Handled = true;
    }

    // 클릭한 다른 앱이 창을 캡처/소유해 마우스 업을 놓치는 경로도 버틴다.
    // 실제 마우스 업 이벤트를 기다리지 않고 입력 해제 상태를 몇 ms 간격으로 확인한다.
    private async void OnDeactivated(object? sender, EventArgs e)
    {
        // Does nothing while the panel is already closed or closing, or while an operation holds
        // _suppressClose.
        if (!_isOpen || _suppressClose || _animatingClose) return;

        // Focus was lost while the left button is still held, for example while pressing in
        // another window. Closing waits until that press ends.
        if (IsLeftButtonPressed())
        {
            // Only one waiter runs at a time. Deactivations that arrive during the wait return
            // here.
            if (_waitingOutsideMouseUp) return;

            _waitingOutsideMouseUp = true;
            try
            {
                await WaitWhileLeftButtonPressedAsync();
                // Yields once at Input priority, so any click that brought focus back to this
                // window is handled before IsActive is checked.
                await Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.Input);
            }
            finally
            {
                _waitingOutsideMouseUp = false;
            }

            // Every condition is checked again after the wait, because during it the panel may
            // have closed, started suppressing, or become active again.
            if (!_isOpen || _suppressClose || _animatingClose || IsActive) return;
        }

        if (_isOpen && !_suppressClose && !IsActive)
            Close(true);
    }

    [DllImport("user32.dll")]
    private static extern bool GetCursorPos(out POINT lpPoint);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
        int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    private struct POINT
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// Shows the window without activating it. Open calls Activate itself once the slide has
    /// started.
    /// </summary>
    private const uint SWP_SHOWWINDOW = 0x0040;
    private const uint SWP_NOACTIVATE = 0x0010;
    private const int VK_LBUTTON = 0x01;

    /// <summary>
    /// True only after the pointer has moved past the drag threshold. Until then, a press on a tile
    /// is only a possible drag.
    /// </summary>
    private bool _dragging;
    private Point _dragStart;       // 논리 좌표
    private Point _grab;            // 타일 내부 포인터 위치
    /// <summary>
    /// _dragItem, _dragButton, _dragPanel and _dragGroup are set together on a tile press and
    /// cleared together. Mouse moves do nothing unless item, panel and group are all set.
    /// </summary>
    private LauncherItemVm? _dragItem;
    private Button? _dragButton;
    private Panel? _dragPanel;
    private LauncherGroupVm? _dragGroup;
    private DragGhost? _ghost;

    private static bool IsLeftButtonPressed()
        => (GetAsyncKeyState(VK_LBUTTON) & 0x8000) != 0;

    /// <summary>
    /// Polls every 30 ms until the button is released. It stops early if the panel closes or starts
    /// closing, so the wait cannot outlive an open session.
    /// </summary>
    private async Task WaitWhileLeftButtonPressedAsync()
    {
        while (IsLeftButtonPressed())
        {
            if (!_isOpen || _animatingClose) return;
            await Task.Delay(30);
        }
    }

    private void Tile_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // A double press launches the item and clears the drag state, so the second press cannot
        // also start a reorder. Marking it handled keeps the Button from processing it.
        if (e.ClickCount >= 2)
        {
            _dragItem = null; _dragButton = null; _dragPanel = null; _dragGroup = null;
            if ((sender as Button)?.DataContext is LauncherItemVm vm)
            {
                vm.LaunchCommand.Execute(null);
                e.Handled = true;
            }
            return;
        }

        _dragging = false;
        // A single press only records where the drag would start. Nothing moves until
        // RootPanel_PreviewMouseMove sees the pointer pass the threshold.
        _dragButton = sender as Button;
        _dragItem = _dragButton?.DataContext as LauncherItemVm;
        _dragStart = e.GetPosition(RootPanel);
        _grab = _dragButton is null ? default : e.GetPosition(_dragButton);
        // The WrapPanel inherits its DataContext from the inner ItemsControl that represents one
        // group, which is how the group of the pressed tile is found.
        _dragPanel = FindWrapPanel(_dragButton);
        _dragGroup = _dragPanel?.DataContext as LauncherGroupVm;
    }

    private void RootPanel_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        if (_dragItem is null || _dragPanel is null || _dragGroup is null) return;
        // If the move arrives with the button already released (the mouse-up was missed), the drag
        // is abandoned without saving the order.
        if (e.LeftButton != MouseButtonState.Pressed) { EndDrag(false); return; }

        var p = e.GetPosition(RootPanel);
        if (!_dragging)
        {
            // The drag starts only when either axis passes the system drag distance. With a
            // threshold of 4, a move of (3,2) is ignored and a move of (5,0) starts the drag.
            if (Math.Abs(p.X - _dragStart.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(p.Y - _dragStart.Y) < SystemParameters.MinimumVerticalDragDistance)
                return; // 클릭과 구분되는 임계 이동 전에는 무시

            _dragging = true;
            // Capturing the mouse and opening the ghost popup can deactivate the window, so
            // auto-close is suppressed before either happens.
            _suppressClose = true;
            StartGhost();
            // Capture keeps moves and the final mouse-up arriving at RootPanel even while the
            // pointer is over gaps or outside the tiles.
            RootPanel.CaptureMouse();
        }

        // 유령은 클릭한 지점에 붙어 따라온다
        _ghost?.SetPosition(p.X - _grab.X, p.Y - _grab.Y);

        // 순서만 논리적으로 교체하면 Flip 애니메이션이 새 배치로 미끄러진다
        var cp = e.GetPosition(_dragPanel);
        // Hit testing uses logical bounds that ignore FLIP translations, so a tile still gliding
        // into place is hit at its new slot.
        var target = HitTestIndex(_dragPanel, cp);
        var from = _dragGroup.Items.IndexOf(_dragItem);
        // Returns -1 when the pointer is over a gap between tiles, which leaves the order
        // unchanged until it reaches another tile.
        if (target < 0 || from < 0 || target == from) return;

        ReorderWithFlip(from, target);
    }

    private void StartGhost()
    {
        if (_dragButton is null || _dragItem is null) return;

        // Each size is at least 1 DIP, so the ghost is never built with a zero size.
        var size = new Size(
            Math.Max(1, _dragButton.ActualWidth),
            Math.Max(1, _dragButton.ActualHeight));

        // The original tile is only made invisible, so it keeps its slot in the WrapPanel and
        // takes part in the reorder layout.
        _dragButton.Opacity = 0;
        _ghost = new DragGhost(RootPanel, _dragItem, size);

        // 유령을 원래 자리에서 시작
        var pos = _dragButton.TransformToAncestor(RootPanel).Transform(new Point(0, 0));
        _ghost.SetPosition(pos.X, pos.Y);
    }

    private void RootPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (_dragging)
        {
            // The release that ends a drag is consumed, so the Button under the pointer does not
            // receive it as a click.
            e.Handled = true; // 드롭 순간의 클릭이 실행으로 번지지 않게
            EndDrag(true);
        }
        else
        {
            // When no drag started, the recorded press is dropped, so a later move with the button
            // down cannot turn into a drag of a stale tile.
            _dragItem = null; _dragButton = null; _dragPanel = null; _dragGroup = null;
        }
    }

    private void EndDrag(bool commit)
    {
        // Releases capture, removes the ghost and shows the real tile again, whether the drag is
        // committed or abandoned.
        if (RootPanel.IsMouseCaptured) RootPanel.ReleaseMouseCapture();

        _ghost?.Close();
        _ghost = null;
        if (_dragButton is not null) _dragButton.Opacity = 1;

        // Only a drag that really moved past the threshold and ended in a mouse-up passes the
        // group's item Ids, in their current order, to PersistSectionOrder.
        if (commit && _dragging && _dragGroup is not null)
            Vm.PersistSectionOrder(_dragGroup.Items.Select(v => v.Model.Id).ToList());

        _suppressClose = false;
        _dragging = false;
        _dragItem = null; _dragButton = null; _dragPanel = null; _dragGroup = null;
        // Focus is taken back, because capture and the ghost popup may have left the window
        // inactive.
        Activate();
    }

    // 이동 전후의 논리 위치 차이만큼 되돌려 놓은 뒤 0으로 애니메이션해
    // 자리가 바뀐 타일이 새 자리로 미끄러져 도착하게 한다.
    private void ReorderWithFlip(int from, int to)
    {
        // Records every child's logical position, moves the item in the collection, and forces
        // layout so the new positions can be read right away. Each child then starts offset by old
        // minus new and animates back to zero. Tiles are 84 wide with margin 4, so neighbours sit
        // 92 DIP apart, and a tile moving one slot left starts at +92 and slides to 0.
        var panel = _dragPanel!;
        var before = new Dictionary<FrameworkElement, Point>();
        foreach (FrameworkElement el in panel.Children) before[el] = LogicalPos(el, panel);

        _dragGroup!.Items.Move(from, to);
        panel.UpdateLayout();

        foreach (FrameworkElement el in panel.Children)
        {
            // An element with no recorded position is skipped, because it has no previous place to
            // slide from.
            if (!before.TryGetValue(el, out var old)) continue;
            var now = LogicalPos(el, panel);
            AnimateFlip(el, old.X - now.X, old.Y - now.Y);
        }
    }

    // RenderTransform(Translate)을 제거해 논리적 원위치를 구한다
    private static Point LogicalPos(FrameworkElement el, Visual root)
    {
        // TransformToAncestor includes the tile's own translation, so that translation is removed
        // again. A tile laid out at x 92 but currently shifted by -40 shows at 52, and subtracting
        // the shift gives back 92.
        var p = el.TransformToAncestor(root).Transform(default);
        if (el.RenderTransform is TranslateTransform t) p = new Point(p.X - t.X, p.Y - t.Y);
        return p;
    }

    private static void AnimateFlip(FrameworkElement el, double dx, double dy)
    {
        // Offsets smaller than half a DIP on both axes are skipped, so unmoved tiles do not start
        // empty animations.
        if (Math.Abs(dx) < 0.5 && Math.Abs(dy) < 0.5) return;

        // A TranslateTransform is created the first time and reused after that. A new animation
        // replaces any running one, so a tile displaced again starts from its newest offset.
        var t = el.RenderTransform as TranslateTransform;
        if (t is null)
        {
            t = new TranslateTransform();
            el.RenderTransform = t;
        }

        var dur = new Duration(TimeSpan.FromMilliseconds(160));
        var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
        t.BeginAnimation(TranslateTransform.XProperty,
            new DoubleAnimation(dx, 0, dur) { EasingFunction = ease });
        t.BeginAnimation(TranslateTransform.YProperty,
            new DoubleAnimation(dy, 0, dur) { EasingFunction = ease });
    }

    private static int HitTestIndex(Panel panel, Point p)
    {
        // Returns the index of the first child whose logical rectangle contains the point, or -1.
        // Sizes are at least 1 DIP, and tile margins are not part of a rectangle, so points inside
        // the 8 DIP gaps return -1.
        for (int i = 0; i < panel.Children.Count; i++)
        {
            if (panel.Children[i] is not FrameworkElement el) continue;
            var pos = LogicalPos(el, panel);
            var bounds = new Rect(pos, new Size(Math.Max(1, el.ActualWidth), Math.Max(1, el.ActualHeight)));
            if (bounds.Contains(p)) return i;
        }
        return -1;
    }

    private static Panel? FindWrapPanel(DependencyObject? start)
    {
        // The walk starts at the parent, so the start element itself is never returned. A null
        // start, or a tree with no WrapPanel above it, gives null.
        var d = start;
        while (d is not null)
        {
            d = VisualTreeHelper.GetParent(d);
            if (d is WrapPanel p) return p;
        }
        return null;
    }

    private void AddButton_Click(object sender, RoutedEventArgs e)
    {
        // The popup has StaysOpen false, so clicking anywhere else dismisses it.
        AddPopup.IsOpen = true;
    }

    private void SettingsButton_Click(object sender, RoutedEventArgs e)
    {
        // The panel starts closing before subscribers run, so a settings window opened by them is
        // not covered by the topmost panel.
        Close(true);
        SettingsRequested?.Invoke();
    }

    private void UpdatePill_Click(object sender, RoutedEventArgs e)
    {
        UpdateRequested?.Invoke();
    }

    private void RenameItem_Click(object sender, RoutedEventArgs e)
    {
        // The menu item's DataContext is the tile's item. Any other DataContext is ignored.
        if (((MenuItem)sender).DataContext is not LauncherItemVm vm) return;

        // The modal prompt takes focus away from the panel, so auto-close is held off until the
        // prompt returns.
        _suppressClose = true;
        try
        {
            var name = InputDialog.Show(this, "별칭 지정", vm.Title);
            // An empty or whitespace-only name keeps the current title.
            if (!string.IsNullOrWhiteSpace(name))
                Vm.RenameItem(vm.Model.Id, name);
        }
        finally
        {
            _suppressClose = false;
            Activate();
        }
    }

    private void RemoveItem_Click(object sender, RoutedEventArgs e)
    {
        if (((MenuItem)sender).DataContext is LauncherItemVm vm)
            Vm.RemoveItem(vm.Model.Id);
    }

    private void RootPanel_DragEnter(object sender, DragEventArgs e)
    {
        // Every enter is counted, including those raised by child elements, and auto-close is held
        // off so an external file drag over the panel does not close it.
        _dragEnterCount++;
        _suppressClose = true;
        // Only file-drop data shows the copy effect. Other data falls through unhandled.
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }
    }

    private void RootPanel_DragLeave(object sender, DragEventArgs e)
    {
        if (_dragEnterCount > 0) _dragEnterCount--;
        // Auto-close comes back only when the count returns to zero, which means the drag has left
        // the panel as a whole and not just one child element.
        if (_dragEnterCount == 0) _suppressClose = false;
    }

    private void RootPanel_DragOver(object sender, DragEventArgs e)
    {
        // Any data without file paths shows no drop effect while hovering.
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop)
            ? DragDropEffects.Copy
            : DragDropEffects.None;
        e.Handled = true;
    }

    private void RootPanel_Drop(object sender, DragEventArgs e)
    {
        // The counter and suppression are reset here so the next drag starts clean.
        _dragEnterCount = 0;
        _suppressClose = false;
        if (e.Data.GetData(DataFormats.FileDrop) is string[] paths)
            foreach (var path in paths) AddDroppedPath(path);
        Activate();
    }

    private void AddDroppedPath(string path)
    {
        LauncherItem item;
        // Folders become Folder items titled with their last path segment. Files become App items
        // when their lower-cased extension is .exe, .lnk, .bat or .cmd, and File items otherwise.
        // For example "Setup.EXE" gives the extension ".exe", Kind App and Title "Setup".
        if (Directory.Exists(path))
        {
            item = new LauncherItem
            {
                Title = new DirectoryInfo(path).Name,
                Kind = LauncherItemKind.Folder,
                Target = path
            };
        }
        else if (File.Exists(path))
        {
            var ext = Path.GetExtension(path).ToLowerInvariant();
            var isExe = ext is ".exe" or ".lnk" or ".bat" or ".cmd";
            item = new LauncherItem
            {
                Title = Path.GetFileNameWithoutExtension(path),
                Kind = isExe ? LauncherItemKind.App : LauncherItemKind.File,
                Target = path
            };
        }
        else return;

        Vm.QuickAdd(item);
    }

    private void AddApp_Click(object sender, RoutedEventArgs e)
    {
        // The add popup is closed before the dialog opens, so it is not left floating above the
        // dialog.
        AddPopup.IsOpen = false;
        var dlg = new Microsoft.Win32.OpenFileDialog
        {
            Title = "앱 또는 파일 선택",
            Filter = "모든 파일 (*.*)|*.*"
        };

        if (ShowDialogSuppressed(() => dlg.ShowDialog() == true))
        {
            var ext = Path.GetExtension(dlg.FileName).ToLowerInvariant();
            // Uses the same extension rule as dropped files, so picking a file and dropping it
            // give the same Kind.
            var isExe = ext is ".exe" or ".lnk" or ".bat" or ".cmd";
            Vm.QuickAdd(new LauncherItem
            {
                Title = Path.GetFileNameWithoutExtension(dlg.FileName),
                Kind = isExe ? LauncherItemKind.App : LauncherItemKind.File,
                Target = dlg.FileName
            });
        }
    }

    private void AddFolder_Click(object sender, RoutedEventArgs e)
    {
        AddPopup.IsOpen = false;
        var dlg = new Microsoft.Win32.OpenFolderDialog { Title = "폴더 선택" };

        // The item is added only when the dialog returns true. A cancelled dialog adds nothing.
        if (ShowDialogSuppressed(() => dlg.ShowDialog() == true))
            Vm.QuickAdd(new LauncherItem
            {
                Title = new DirectoryInfo(dlg.FolderName).Name,
                Kind = LauncherItemKind.Folder,
                Target = dlg.FolderName
            });
    }

    private void AddUrl_Click(object sender, RoutedEventArgs e)
    {
        AddPopup.IsOpen = false;
        // Two modal prompts follow, so auto-close is held off until both are done or one is
        // cancelled.
        _suppressClose = true;
        try
        {
            var url = InputDialog.Show(this, "웹 주소 (URL)", "https://");
            if (string.IsNullOrWhiteSpace(url)) return;
            if (!url.Contains("://")) url = "https://" + url;

            var title = InputDialog.Show(this, "표시 이름", url);
            // Only a null answer cancels here. An empty title is accepted and stored as the item's
            // title.
            if (title is null) return;

            Vm.QuickAdd(new LauncherItem
            {
                Title = title,
                Kind = LauncherItemKind.Url,
                Target = url
            });
        }
        finally
        {
            _suppressClose = false;
            Activate();
        }
    }

    private bool ShowDialogSuppressed(Func<bool> show)
    {
        _suppressClose = true;
        // 대화상자가 초기화되는 동안 슬라이더가 보류되지 않도록 일시 해제한다.
        // 원본 Topmost는 마지막 Activate() 이전에 반드시 복원해야 확장 패널 위에 열린다.
        bool wasTopmost = Topmost;
        Topmost = false;
        try
        {
            // An exception from the dialog still passes through the finally block, which restores
            // Topmost and the close state before it propagates.
            return show();
        }
        finally
        {
            Topmost = wasTopmost;
            _suppressClose = false;
            Activate();
        }
    }

    /// <summary>
    /// The placement from the most recent Open. Resizing reads its work-area rectangle and edge,
    /// and does nothing before the first Open.
    /// </summary>
    private PanelPlacement? _placement;
    /// <summary>
    /// The panel's size along the slide axis, in physical pixels, from the most recent resize step.
    /// </summary>
    private int _curSize;

    private bool _alwaysShowSearch;

    /// <summary>
    /// Open does not check _isOpen, so calling it on an open panel restarts the slide from the
    /// off-edge offset.
    /// </summary>
    public void Open(PanelPlacement p)
    {
        _openGen++; // 진행 중인 닫기 애니메이션이 새 열림을 숨기지 못하게
        _animatingClose = false;
        _fromOffset = p.FromOffsetDip;
        _horizontal = p.Horizontal;
        _placement = p;

        ConfigureResizeGrip(p.Edge);

        // 물리 크기로 창을 정확히 배치한 뒤, 화면 가장자리의 DIP 좌표로 윈도우 밖에서 슬라이드 인한다
        var horizontalScroll = p.Edge is SlideEdge.Top or SlideEdge.Bottom;
        // Panels on the top or bottom edge scroll their tiles sideways. Panels on the left or
        // right edge scroll them vertically.
        ContentScroll.VerticalScrollBarVisibility = horizontalScroll
            ? ScrollBarVisibility.Disabled
            : ScrollBarVisibility.Auto;
        ContentScroll.HorizontalScrollBarVisibility = horizontalScroll
            ? ScrollBarVisibility.Auto
            : ScrollBarVisibility.Disabled;

        BeginAnimation(OpacityProperty, null); // 닫기 애니메이션이 핀해 둔 잔존값을 해제
        // The window stays transparent until it has been shown, moved and laid out, so nothing is
        // visible at its old place or size.
        Opacity = 0;

        var prop = _horizontal ? TranslateTransform.XProperty : TranslateTransform.YProperty;
        // Both axes are cleared before the start offset is set, because an animation left over
        // from an earlier open along the other axis would otherwise hold its value.
        SlideTransform.BeginAnimation(TranslateTransform.XProperty, null);
        SlideTransform.BeginAnimation(TranslateTransform.YProperty, null);
        SlideTransform.X = _horizontal ? _fromOffset : 0;
        SlideTransform.Y = _horizontal ? 0 : _fromOffset;

        Vm.SearchText = "";
        if (_alwaysShowSearch)
            ShowSearchBarImmediate();
        else
            HideSearchBarImmediate();

        Show();
        // Placement uses physical pixels through SetWindowPos instead of WPF's DIP Left and Top,
        // so the window matches the work area exactly under display scaling.
        SetWindowPos(new System.Windows.Interop.WindowInteropHelper(this).Handle,
            HWND_TOPMOST, p.PhysX, p.PhysY, p.PhysWidth, p.PhysHeight,
            SWP_SHOWWINDOW | SWP_NOACTIVATE);

        // Layout is forced at the new size before the window becomes visible and the slide starts.
        UpdateLayout();
        Opacity = 1;

        var anim = new DoubleAnimation(_fromOffset, 0, SlideDuration)
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
        };
        SlideTransform.BeginAnimation(prop, anim);

        // _isOpen is set before Activate, so a deactivation that happens during activation is
        // judged against an open panel.
        _isOpen = true;
        Activate();

        if (_alwaysShowSearch)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A Close that ran before this deferred callback cancels the focus request.
                if (!_isOpen) return;
                SearchBox.Focus();
                Keyboard.Focus(SearchBox);
            }), System.Windows.Threading.DispatcherPriority.Input);
        }
    }

    public void Close(bool animated)
    {
        // A second call while closed or already closing does nothing. Per-session state is reset
        // before any animation starts.
        if (!_isOpen || _animatingClose) return;
        _isOpen = false;
        _dragEnterCount = 0;
        _waitingOutsideMouseUp = false;
        if (!_alwaysShowSearch)
            HideSearchBarImmediate();
        else
            Vm.SearchText = "";

        // A close without animation parks the window at once and never sets _animatingClose.
        if (!animated)
        {
            ParkHidden();
            return;
        }

        _animatingClose = true;
        // The open generation is captured so the completion handler can recognize an Open that
        // happened during the close.
        var gen = _openGen;

        var prop = _horizontal ? TranslateTransform.XProperty : TranslateTransform.YProperty;
        var anim = new DoubleAnimation(0, _fromOffset, SlideDuration)
        {
            EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
        };
        anim.Completed += (_, _) =>
        {
            // 닫는 도중 다시 열렸다면 이 애니메이션이 새 열림을 숨기면 안 된다
            if (gen != _openGen || _isOpen) return;
            // _animatingClose is cleared only here or by Open, so an interrupted close leaves the
            // flag for the next Open to clear.
            _animatingClose = false;
            ParkHidden();
        };
        SlideTransform.BeginAnimation(prop, anim);
    }

    // 윈도우 밖으로 완전히 보낸다 — 화면 가장자리의 어떤 픽셀도 남기지 않는다.
    // 마지막 프레임의 잔존 픽셀을 불투명도와 트랜스폼 해제로 확실히 비운다.
    private void ParkHidden()
    {
        Hide();
        // The held opacity animation is cleared before the value goes back to 1, so the next Open
        // starts from a clean local value.
        BeginAnimation(OpacityProperty, null);
        Opacity = 1;
        Left = -32000;
        Top = -32000;
        SlideTransform.BeginAnimation(TranslateTransform.XProperty, null);
        SlideTransform.BeginAnimation(TranslateTransform.YProperty, null);
    }

    private void ConfigureResizeGrip(SlideEdge edge)
    {
        // The grip is a 6 DIP strip on the panel edge that faces away from the screen edge,
        // stretched along that edge. A panel on the right edge gets its grip on its left side.
        switch (edge)
        {
            case SlideEdge.Right:
                ResizeGrip.HorizontalAlignment = HorizontalAlignment.Left;
                ResizeGrip.VerticalAlignment = VerticalAlignment.Stretch;
                ResizeGrip.Width = 6;
                ResizeGrip.Height = double.NaN;
                ResizeGrip.Cursor = Cursors.SizeWE;
                break;
            case SlideEdge.Left:
                ResizeGrip.HorizontalAlignment = HorizontalAlignment.Right;
                ResizeGrip.VerticalAlignment = VerticalAlignment.Stretch;
                ResizeGrip.Width = 6;
                ResizeGrip.Height = double.NaN;
                ResizeGrip.Cursor = Cursors.SizeWE;
                break;
            case SlideEdge.Top:
                ResizeGrip.VerticalAlignment = VerticalAlignment.Bottom;
                ResizeGrip.HorizontalAlignment = HorizontalAlignment.Stretch;
                ResizeGrip.Height = 6;
                ResizeGrip.Width = double.NaN;
                ResizeGrip.Cursor = Cursors.SizeNS;
                break;
            case SlideEdge.Bottom:
                ResizeGrip.VerticalAlignment = VerticalAlignment.Top;
                ResizeGrip.HorizontalAlignment = HorizontalAlignment.Stretch;
                ResizeGrip.Height = 6;
                ResizeGrip.Width = double.NaN;
                ResizeGrip.Cursor = Cursors.SizeNS;
                break;
        }
    }

    private void ResizeGrip_DragStarted(object sender, DragStartedEventArgs e)
    {
        // Dragging the grip can take focus away from the panel, so auto-close is held off until
        // DragCompleted.
        _suppressClose = true;
    }

    /// <summary>
    /// The work-area extent along the slide axis, stored by DragDelta. It stays 0 until a DragDelta
    /// has run, and DragCompleted reports nothing while it is 0.
    /// </summary>
    private int _curWaSize;

    private void ResizeGrip_DragDelta(object sender, DragDeltaEventArgs e)
    {
        if (_placement is null) return;

        // 그립 드래그 대신 커서 위치에서 크기를 직접 계산 → 커서를 따라간다
        if (!GetCursorPos(out var cursor)) return;

        int newWindowX = _placement.WaX, newWindowY = _placement.WaY;
        int newWindowW = _placement.WaW, newWindowH = _placement.WaH;

        switch (_placement.Edge)
        {
            case SlideEdge.Right:
            {
                // 커서 = 창의 왼쪽 모서리
                int minW = (int)(_placement.WaW * 0.1);
                int maxW = _placement.WaW;
                // The right edge stays fixed at WaX+WaW, and the width runs from the cursor to
                // that edge, limited to 10%–100% of WaW. With WaX 0 and WaW 1920, a cursor at 1500
                // gives width 420 at X 1500, and a cursor at 1910 is raised to the minimum 192 at
                // X 1728.
                newWindowW = Math.Clamp(_placement.WaX + _placement.WaW - cursor.X, minW, maxW);
                newWindowX = _placement.WaX + _placement.WaW - newWindowW;
                newWindowY = _placement.WaY;
                newWindowH = _placement.WaH;
                break;
            }
            case SlideEdge.Left:
            {
                int minW = (int)(_placement.WaW * 0.1);
                int maxW = _placement.WaW;
                // The left edge stays at WaX and the width follows the cursor. The 10% minimum is
                // truncated, so a WaW of 1366 gives 136.
                newWindowW = Math.Clamp(cursor.X - _placement.WaX, minW, maxW);
                newWindowX = _placement.WaX;
                newWindowY = _placement.WaY;
                newWindowH = _placement.WaH;
                break;
            }
            case SlideEdge.Top:
            {
                int minH = (int)(_placement.WaH * 0.1);
                int maxH = _placement.WaH;
                // The top edge stays at WaY and the height follows the cursor, limited to 10%–100%
                // of WaH.
                newWindowH = Math.Clamp(cursor.Y - _placement.WaY, minH, maxH);
                newWindowX = _placement.WaX;
                newWindowY = _placement.WaY;
                newWindowW = _placement.WaW;
                break;
            }
            case SlideEdge.Bottom:
            {
                int minH = (int)(_placement.WaH * 0.1);
                int maxH = _placement.WaH;
                // The bottom edge stays at WaY+WaH, so Y is recalculated from the clamped height.
                newWindowH = Math.Clamp(_placement.WaY + _placement.WaH - cursor.Y, minH, maxH);
                newWindowX = _placement.WaX;
                newWindowY = _placement.WaY + _placement.WaH - newWindowH;
                newWindowW = _placement.WaW;
                break;
            }
        }

        // The new rectangle is applied right away with SetWindowPos, keeping the window topmost
        // and not activating it.
        SetWindowPos(new System.Windows.Interop.WindowInteropHelper(this).Handle,
            HWND_TOPMOST, newWindowX, newWindowY, newWindowW, newWindowH,
            SWP_SHOWWINDOW | SWP_NOACTIVATE);

        // The size along the slide axis and the matching work-area size are stored so
        // DragCompleted can compute a ratio.
        _curSize = _placement.Horizontal ? newWindowW : newWindowH;
        _curWaSize = _placement.Horizontal ? _placement.WaW : _placement.WaH;
    }


    private void ResizeGrip_DragCompleted(object sender, DragCompletedEventArgs e)
    {
        _suppressClose = false;
        if (_curWaSize > 0)
        {
            // 드래그한 실제 창 크기 / 작업 영역 크기 → 새 패널 비율
            var ratio = Math.Clamp((double)_curSize / _curWaSize, 0.1, 1.0);
            RatioChanged?.Invoke(ratio);
        }
        Activate();
    }

    /// <summary>
    /// Carries the panel's size along the slide axis as a fraction of the work area, raised once
    /// per finished resize.
    /// </summary>
    public event Action<double>? RatioChanged;

    #region Drag Ghost

    // 원본 타일의 RenderTransform과 충돌하지 않도록 Popup으로 유령을 그린다.
    // Popup(Placement=Relative)은 앱 창 위에 떠서 가려짐 없이 포인터를 따라간다.
    private sealed class DragGhost
    {
        /// <summary>
        /// The ghost's popup is opened by the first SetPosition and emptied by Close.
        /// </summary>
        private readonly Popup _popup;

        /// <summary>
        /// The ghost is drawn as a copy of the tile at the tile's measured size. Colours and font
        /// come from resources when found, and from the built-in fallbacks otherwise.
        /// </summary>
        public DragGhost(FrameworkElement placementTarget, LauncherItemVm item, Size size)
        {
            // Resources are searched from the placement target upward. When the key is missing or
            // is not a Brush, a new solid brush in the given colour is used.
            Brush Get(string key, Color fallback)
                => placementTarget.TryFindResource(key) as Brush
                   ?? new SolidColorBrush(fallback);

            var accent = Get("PrimaryBrush", Color.FromRgb(0x25, 0x63, 0xEB));
            var soft = Get("PrimarySoftBrush", Color.FromRgb(0xDB, 0xEA, 0xFE));
            var textBrush = Get("TextBrush", Color.FromRgb(0x0F, 0x17, 0x2A));
            var font = placementTarget.TryFindResource("PretendardFont") as FontFamily
                       ?? new FontFamily("Segoe UI");

            var stack = new StackPanel();
            var image = new Image
            {
                Source = item.Icon,
                Width = 36,
                Height = 36,
                HorizontalAlignment = HorizontalAlignment.Center,
                Opacity = item.Missing ? 0.4 : 1.0
            };
            RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
            stack.Children.Add(image);
            stack.Children.Add(new TextBlock
            {
                Text = item.Title,
                Margin = new Thickness(0, 6, 0, 0),
                TextAlignment = TextAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxHeight = 30,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 11,
                FontFamily = font,
                Foreground = textBrush
            });
            var ghost = new Border
            {
                Width = size.Width,
                Height = size.Height,
                CornerRadius = new CornerRadius(10),
                BorderThickness = new Thickness(1.5),
                BorderBrush = accent,
                Background = soft,
                Padding = new Thickness(6, 8, 6, 8),
                Child = stack,
                SnapsToDevicePixels = true,
                UseLayoutRounding = true,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };

            // Popup은 WPF Effect(DropShadow)를 지원하지 않아 그림자는 우하단 오프셋으로 흉내낸다
            var shadow = new Border
            {
                Width = size.Width,
                Height = size.Height,
                CornerRadius = new CornerRadius(10),
                Background = new SolidColorBrush(Color.FromArgb(0x40, 0, 0, 0)),
                Margin = new Thickness(2, 3, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                IsHitTestVisible = false
            };

            // The host is 6 DIP larger in each direction so the shadow, offset by 2 and 3 DIP, is
            // not clipped. It ignores hit testing, so it can never take the pointer away from
            // RootPanel.
            var host = new Grid
            {
                Width = size.Width + 6,
                Height = size.Height + 6,
                IsHitTestVisible = false,
                Opacity = 0.92
            };
            host.Children.Add(shadow);
            host.Children.Add(ghost);

            // Relative placement measures the offsets from RootPanel's top-left corner, which is
            // the same space as the GetPosition(RootPanel) points used by the drag. StaysOpen true
            // keeps the ghost open during clicks and moves elsewhere.
            _popup = new Popup
            {
                PlacementTarget = placementTarget,
                Placement = PlacementMode.Relative,
                AllowsTransparency = true,
                IsHitTestVisible = false,
                StaysOpen = true,
                Focusable = false,
                PopupAnimation = PopupAnimation.None,
                Child = host
            };
        }

        public void SetPosition(double x, double y)
        {
            _popup.HorizontalOffset = x;
            _popup.VerticalOffset = y;
            // The popup opens on the first call, so the ghost first appears already at its
            // starting position.
            if (!_popup.IsOpen) _popup.IsOpen = true;
        }

        public void Close()
        {
            _popup.IsOpen = false;
            // Clearing Child releases the ghost's visuals. EndDrag discards the instance, and the
            // next drag builds a new one.
            _popup.Child = null;
        }
    }

    #endregion

    #region Keyboard Navigation

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (!_isOpen) return;

        // In the search box, Down moves focus to the first tile and Enter launches Vm.FirstItem
        // when there is one. Every other key is left alone so typing works normally.
        if (Keyboard.FocusedElement == SearchBox)
        {
            if (e.Key == Key.Down)
            {
                FocusFirstTile();
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                Vm.FirstItem?.LaunchCommand.Execute(null);
                e.Handled = true;
            }
            return;
        }

        // Arrow keys and Enter are taken over only when focus is on a tile button bound to an
        // item. Other keys keep their default behaviour.
        if (Keyboard.FocusedElement is Button focusedBtn &&
            focusedBtn.DataContext is LauncherItemVm)
        {
            switch (e.Key)
            {
                case Key.Right:
                    FocusTileInDirection(focusedBtn, FocusNavigationDirection.Right);
                    e.Handled = true;
                    break;
                case Key.Left:
                    FocusTileInDirection(focusedBtn, FocusNavigationDirection.Left);
                    e.Handled = true;
                    break;
                case Key.Down:
                    FocusTileInDirection(focusedBtn, FocusNavigationDirection.Down);
                    e.Handled = true;
                    break;
                case Key.Up:
                    FocusTileInDirection(focusedBtn, FocusNavigationDirection.Up);
                    e.Handled = true;
                    break;
                case Key.Enter:
                    if (focusedBtn.DataContext is LauncherItemVm vm)
                        vm.LaunchCommand.Execute(null);
                    e.Handled = true;
                    break;
            }
        }
    }

    private void FocusTileInDirection(Button current, FocusNavigationDirection dir)
    {
        // Collects all tiles across every group and picks, among those lying strictly beyond half
        // a DIP in the chosen direction, the one with the smallest squared distance. From centre
        // (46,50), going Right, (138,50) scores 8464 and beats (138,150) at 18464. On a tie the
        // tile found first wins, and with no candidate focus stays where it is.
        var tiles = new List<Button>();
        CollectTiles(ContentScroll, tiles);

        var currentPos = TileCenter(current);
        Button? best = null;
        double bestDist = double.MaxValue;

        foreach (var tile in tiles)
        {
            if (tile == current) continue;
            var pos = TileCenter(tile);
            var dx = pos.X - currentPos.X;
            var dy = pos.Y - currentPos.Y;

            double primary, secondary;
            switch (dir)
            {
                case FocusNavigationDirection.Up:
                    if (dy >= -0.5) continue;
                    primary = -dy; secondary = Math.Abs(dx); break;
                case FocusNavigationDirection.Down:
                    if (dy <= 0.5) continue;
                    primary = dy; secondary = Math.Abs(dx); break;
                case FocusNavigationDirection.Left:
                    if (dx >= -0.5) continue;
                    primary = -dx; secondary = Math.Abs(dy); break;
                case FocusNavigationDirection.Right:
                    if (dx <= 0.5) continue;
                    primary = dx; secondary = Math.Abs(dy); break;
                default: continue;
            }

            var dist = primary * primary + secondary * secondary;
            if (dist < bestDist) { bestDist = dist; best = tile; }
        }

        if (best is not null)
        {
            // BringIntoView makes the enclosing ScrollViewer scroll the chosen tile into view
            // before it takes focus.
            best.BringIntoView();
            best.Focus();
            Keyboard.Focus(best);
        }
    }

    private Point TileCenter(FrameworkElement el)
    {
        // Positions include any current translation, so a tile still in a FLIP animation is
        // measured where it appears on screen.
        var pos = el.TransformToAncestor(RootPanel).Transform(new Point(0, 0));
        return new Point(pos.X + el.ActualWidth / 2, pos.Y + el.ActualHeight / 2);
    }

    private static void CollectTiles(DependencyObject root, List<Button> tiles)
    {
        var count = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);
            // The search does not go inside a matched tile, so only top-level tile buttons are
            // collected, in depth-first visual order.
            if (child is Button b && b.DataContext is LauncherItemVm)
                tiles.Add(b);
            else
                CollectTiles(child, tiles);
        }
    }

    private void FocusFirstTile()
    {
        // This is the first tile in depth-first visual order, meaning the first tile of the first
        // group. When there are no tiles, focus stays in the search box.
        var first = FindFirstTile(ContentScroll);
        if (first != null)
        {
            first.Focus();
            Keyboard.Focus(first);
        }
    }

    private static Button? FindFirstTile(DependencyObject root)
    {
        var count = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);
            if (child is Button b && b.DataContext is LauncherItemVm)
                return b;

            // Searches each child's subtree before moving on to the next sibling, so earlier
            // groups come before later ones.
            var found = FindFirstTile(child);
            if (found != null) return found;
        }
        return null;
    }

    #endregion

}
