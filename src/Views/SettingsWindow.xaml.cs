/*
 * Code-behind for the settings window that switches between four category pages, captures a global
 * hotkey and pages through a fixed list of version notes. The Loaded handler opens the general
 * page and shows the current hotkey. The Closed handler calls RevertPreview unless Save_Click set
 * _saved first. The hotkey box turns a key press into a candidate through HotKeyCapture.FromInput
 * and tests it with a trial RegisterHotKey call. Only a candidate that passes is passed to
 * Vm.SetHotKey.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using SolneRo.Services;
using SolneRo.ViewModels;

namespace SolneRo.Views;

public partial class SettingsWindow : Window
{
    /// <summary>
    /// This is set only by Save_Click. Closing with the ✕ button, Cancel or any other route leaves
    /// it false, so the preview is reverted.
    /// </summary>
    private bool _saved;

    // 설정의 업데이트 기록 페이지네이션
    private static readonly (string Version, string Date, bool IsLatest, string[] Notes)[] _changelog =
    {
        ("v1.0.2", "2026-07-19", true, new[]
        {
            "패널 투명도 지정 — 설정 > 일반에서 트랙바로 패널 투명도를 조절할 수 있습니다. 낮을수록 배경이 더 비칩니다." }),
        ("v1.0.1", "2026-07-18", false, new[]
        {
            "트레이 아이콘 우클릭 메뉴 디자인 개선 — 트레이 아이콘을 우클릭했을 때 나오는 메뉴를 Devez와 동일한 둥근 카드·아이콘 스타일로 바꿉니다." }),
        ("v1.0.0", "2026-07-18", false, new[]
        {
            "SolneRo 첫 출시 — 전역 단축키로 화면 가장자리에서 슬라이드되는 런처 패널을 제공합니다." })
    };
    /// <summary>
    /// With the three entries below, Ceiling(3 / 5.0) = 1 page, so the pager stays collapsed.
    /// </summary>
    private const int ChangelogPageSize = 5;
    /// <summary>
    /// This is a zero-based page index. ShowPanel resets it to 0 each time the changelog category
    /// is checked.
    /// </summary>
    private int _changelogPage;

    public SettingsWindow()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            // Checking the radio button here, after the named panels exist, makes the general page
            // the visible one.
            CatGeneral.IsChecked = true;
            ShowPanel();
            HotKeyText.Text = Vm.HotKeyDisplay;
        };
        Closed += (_, _) =>
        {
            if (!_saved)
            {
                Vm.RevertPreview();
            }
        };
    }

    /// <summary>
    /// Every handler goes through this cast, so DataContext must already be a SettingsViewModel.
    /// Any other type throws InvalidCastException.
    /// </summary>
    private SettingsViewModel Vm => (SettingsViewModel)DataContext;

    private void ThemeCard_Click(object sender, MouseButtonEventArgs e)
    {
        // The Tag values in the markup are Light, Dark and System. Senders without a string Tag
        // are ignored.
        if (sender is FrameworkElement fe && fe.Tag is string key)
        {
            Vm.SelectedTheme = key;
        }
    }

    private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // The window has no system title bar, so this is the only way to drag it. DragMove throws
        // unless the left button is down, which is why the button is checked first.
        if (e.ChangedButton == MouseButton.Left)
        {
            DragMove();
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    private void Cancel_Click(object sender, RoutedEventArgs e) => Close();

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        Vm.Save();
        // The flag must be set before Close, because Close raises Closed synchronously and that
        // handler reads it.
        _saved = true;
        Close();
    }

    private void Category_Checked(object sender, RoutedEventArgs e) => ShowPanel();

    private void ShowPanel()
    {
        // Checked can fire while InitializeComponent is still building the tree, before the panel
        // fields are assigned. In that case nothing is shown yet.
        if (GeneralPanel is null || HotkeyPanel is null || ThemePanel is null || ChangelogPanel is null)
        {
            return;
        }

        GeneralPanel.Visibility = CatGeneral.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        HotkeyPanel.Visibility = CatHotkey.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        ThemePanel.Visibility = CatTheme.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        ChangelogPanel.Visibility = CatChangelog.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;

        if (CatChangelog.IsChecked == true)
        {
            _changelogPage = 0;
            RenderChangelogPage();
        }
    }

    /// <summary>
    /// Rebuilds the visible cards from scratch. For example, with 12 entries on page 2 it skips 10
    /// and takes 2, the indicator reads "3 / 3", and Next is disabled.
    /// </summary>
    private void RenderChangelogPage()
    {
        ChangelogItemsHost.Children.Clear();
        // The double division is needed because integer 3 / 5 would give 0 pages.
        int totalPages = (int)Math.Ceiling(_changelog.Length / (double)ChangelogPageSize);
        var pageItems = _changelog.Skip(_changelogPage * ChangelogPageSize).Take(ChangelogPageSize);
        foreach (var (version, date, isLatest, notes) in pageItems)
        {
            ChangelogItemsHost.Children.Add(MakeVersionCard(version, date, isLatest, notes));
        }

        if (totalPages > 1)
        {
            ChangelogPager.Visibility = Visibility.Visible;
            PageIndicator.Text = $"{_changelogPage + 1} / {totalPages}";
            PrevPageBtn.IsEnabled = _changelogPage > 0;
            NextPageBtn.IsEnabled = _changelogPage < totalPages - 1;
        }
        else
        {
            ChangelogPager.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// FindResource copies the brushes in effect now, so a theme change does not restyle existing
    /// cards until they are rendered again. A missing key throws.
    /// </summary>
    private Border MakeVersionCard(string version, string date, bool isLatest, string[] notes)
    {
        // 버전 태그: 최신 = Primary 강조, 구버전 = 회색 중성
        var tagBg = isLatest
            ? (Brush)FindResource("PrimarySoftBrush")
            : (Brush)FindResource("PanelSoftBrush");
        var tagFg = isLatest
            ? (Brush)FindResource("PrimaryBrush")
            : (Brush)FindResource("TextMutedBrush");

        var tagText = new TextBlock
        {
            Text = version,
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Foreground = tagFg
        };
        var tag = new Border
        {
            Background = tagBg,
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 3, 8, 3),
            Child = tagText
        };

        var dateText = new TextBlock
        {
            Text = date,
            FontSize = 12,
            Foreground = (Brush)FindResource("TextMutedBrush"),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0, 0, 0)
        };

        var headerRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Margin = new Thickness(0, 0, 0, 10)
        };
        headerRow.Children.Add(tag);
        headerRow.Children.Add(dateText);

        var notesText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13,
            Foreground = (Brush)FindResource("TextBrush"),
            LineHeight = 22
        };
        foreach (var note in notes)
        {
            // A LineBreak goes only between notes, never before the first one. An empty notes
            // array leaves an empty text block.
            if (notesText.Inlines.Count > 0)
            {
                notesText.Inlines.Add(new System.Windows.Documents.LineBreak());
            }

            notesText.Inlines.Add(new System.Windows.Documents.Run("• " + note));
        }

        var inner = new StackPanel();
        inner.Children.Add(headerRow);
        inner.Children.Add(notesText);

        return new Border
        {
            Background = (Brush)FindResource("PanelBrush"),
            CornerRadius = new CornerRadius(10),
            BorderBrush = (Brush)FindResource("LineBrush"),
            BorderThickness = new Thickness(1),
            Margin = new Thickness(0, 0, 0, 12),
            Padding = new Thickness(16, 14, 16, 14),
            Child = inner
        };
    }

    private void PrevPageBtn_Click(object sender, RoutedEventArgs e)
    {
        // The button is already disabled on the first page, but the handler still refuses to go
        // below 0.
        if (_changelogPage > 0)
        {
            _changelogPage--;
            RenderChangelogPage();
        }
    }

    private void NextPageBtn_Click(object sender, RoutedEventArgs e)
    {
        // The page count is recomputed the same way as in RenderChangelogPage, so the last valid
        // index is totalPages - 1.
        int totalPages = (int)Math.Ceiling(_changelog.Length / (double)ChangelogPageSize);
        if (_changelogPage < totalPages - 1)
        {
            _changelogPage++;
            RenderChangelogPage();
        }
    }

    private void HotKeyBorder_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // The mouse event is marked handled, and focus is set later through the dispatcher, after
        // this mouse input finishes processing.
        e.Handled = true;
        Dispatcher.BeginInvoke(() => Keyboard.Focus(HotKeyBorder));
    }

    private void HotKeyBorder_GotFocus(object sender, RoutedEventArgs e)
    {
        HotKeyText.Text = "키를 누르세요…";
        // SetResourceReference keeps these colors linked to the resource, so they follow a theme
        // switch while focused.
        HotKeyText.SetResourceReference(TextBlock.ForegroundProperty, "TextMutedBrush");
        HotKeyBorder.SetResourceReference(Border.BorderBrushProperty, "PrimaryBrush");
    }

    private void HotKeyBorder_LostFocus(object sender, RoutedEventArgs e)
    {
        // This shows the new hotkey if one was accepted, and the old one otherwise. It also clears
        // any error message.
        HotKeyText.Text = Vm.HotKeyDisplay;
        HotKeyText.SetResourceReference(TextBlock.ForegroundProperty, "TextBrush");
        HotKeyBorder.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
    }

    private void HotKeyBorder_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Every key is swallowed, so keys like Tab or Enter act as hotkey candidates instead of
        // navigating.
        e.Handled = true;
        // While Alt is held, WPF reports Key.System and puts the real key in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        if (key == Key.Escape)
        {
            // Moving focus away triggers LostFocus, which restores the display without changing
            // the hotkey.
            HotKeyBorder.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            return;
        }

        var captured = HotKeyCapture.FromInput(key, Keyboard.Modifiers);
        if (captured is null)
        {
            return; // 단일 수정키만 누른 상태 — 계속 대기
        }

        if (!CanRegister(captured))
        {
            // The error stays until the next key press or until focus is lost.
            HotKeyText.Text = "사용할 수 없는 키입니다. 다른 키를 누르세요";
            HotKeyText.SetResourceReference(TextBlock.ForegroundProperty, "DangerBrush");
            return;
        }

        Vm.SetHotKey(captured);
        HotKeyText.Text = captured.Display;
        HotKeyBorder.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
    }

    /// <summary>핫키 후보가 다른 앱에 점유됐는지 실제 시험 등록으로 확인한다.</summary>
    private bool CanRegister(Models.HotKeyConfig cfg)
    {
        // The combination already in use is accepted without a trial registration.
        var current = Vm.CurrentHotKey;
        if (cfg.Modifiers == current.Modifiers && cfg.VirtualKey == current.VirtualKey)
        {
            return true;
        }

        var hwnd = new WindowInteropHelper(this).Handle;
        // Without a window handle no trial is possible, so the candidate is accepted.
        if (hwnd == IntPtr.Zero)
        {
            return true;
        }

        // A false result means the combination could not be registered. A success is undone at
        // once, so the test leaves nothing registered under this fixed id.
        bool ok = RegisterHotKey(hwnd, 0xC0DE, cfg.Modifiers, cfg.VirtualKey);
        if (ok)
        {
            UnregisterHotKey(hwnd, 0xC0DE);
        }

        return ok;
    }

    /// <summary>
    /// No SetLastError is declared, so the reason for a failed registration is not available.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll")]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
}
