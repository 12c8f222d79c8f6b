/*
 * Backs the settings window. The constructor copies every saved value into private fields, the
 * bound properties edit only those fields, and nothing is persisted until Save builds a fresh
 * AppSettings from them. Theme is the exception: it is applied immediately as a preview, so
 * RevertPreview must be called when the window closes without saving. Save writes the settings,
 * updates the autostart registry entry and then hands the new settings to the owner callback, in
 * that order. Section order has no control here and is carried through unchanged.
 */
using System.Collections.ObjectModel;
using System.Linq;
using SolneRo.Common;
using SolneRo.Models;
using SolneRo.Services;

namespace SolneRo.ViewModels;

/// <summary>
/// 설정 창 MVVM. 탭 엄청 만들지 않고 한 화면에 설정 항목 배치:
/// monitor, edge, hotkey, autostart, theme.
/// </summary>
public sealed class SettingsViewModel : ObservableObject
{
    private readonly SettingsService _settingsService;
    private readonly MonitorService _monitorService;
    private readonly AutoStartService _autoStart;
    private readonly ThemeService _theme;
    private readonly Action<AppSettings> _onSaved;
    /// <summary>
    /// Theme at load time; RevertPreview restores it.
    /// </summary>
    private readonly string _originalTheme;
    private readonly List<LauncherSection> _sectionOrder;

    public SettingsViewModel(
        SettingsService settingsService,
        MonitorService monitorService,
        AutoStartService autoStart,
        ThemeService theme,
        Action<AppSettings> onSaved)
    {
        _settingsService = settingsService;
        _monitorService = monitorService;
        _autoStart = autoStart;
        _theme = theme;
        _onSaved = onSaved;

        var settings = _settingsService.LoadSettings();
        _originalTheme = settings.Theme;
        // Fields are set directly rather than through the properties, so construction neither
        // raises change notifications nor applies a theme preview.
        _selectedTheme = settings.Theme;
        _closeOnLaunch = settings.CloseOnLaunch;
        _alwaysShowSearch = settings.AlwaysShowSearch;

        Monitors = new ObservableCollection<MonitorInfo>(_monitorService.GetMonitors());
        // Falls back from the saved device name to the primary monitor, then to the first listed
        // one. It stays null only if no monitors are reported, and Save then stores a null device
        // name.
        _selectedMonitor = Monitors.FirstOrDefault(m => m.DeviceName == settings.MonitorDeviceName)
                           ?? Monitors.FirstOrDefault(m => m.IsPrimary)
                           ?? Monitors.FirstOrDefault();
        _edge = settings.Edge;
        _hotKey = settings.HotKey;
        _autoStartEnabled = settings.AutoStart;
        _panelRatio = settings.PanelRatio;
        // Clamped on load to the same 0.2–1.0 range the percent setter enforces, so an
        // out-of-range stored value is corrected before it reaches the slider.
        _panelOpacity = Math.Clamp(settings.PanelOpacity, 0.2, 1.0);
        _panelTitle = string.IsNullOrWhiteSpace(settings.PanelTitle) ? "SolneRo" : settings.PanelTitle;
        _sectionOrder = settings.SectionOrder; // 그대로 보존하며 저장(설정 창엔 UI 없음 — 기존 순서 유지)
    }

    private string _panelTitle;
    public string PanelTitle
    {
        get => _panelTitle;
        set => SetProperty(ref _panelTitle, value);
    }

    public ObservableCollection<MonitorInfo> Monitors { get; }

    private MonitorInfo? _selectedMonitor;
    public MonitorInfo? SelectedMonitor
    {
        get => _selectedMonitor;
        set => SetProperty(ref _selectedMonitor, value);
    }

    private SlideEdge _edge = SlideEdge.Left;
    /// <summary>
    /// Four bools map one SlideEdge onto radio buttons. Setting any of them to false is ignored,
    /// because a button is unchecked implicitly when another becomes true.
    /// </summary>
    public bool EdgeLeft { get => _edge == SlideEdge.Left; set { if (value) SetEdge(SlideEdge.Left); } }
    public bool EdgeRight { get => _edge == SlideEdge.Right; set { if (value) SetEdge(SlideEdge.Right); } }
    public bool EdgeTop { get => _edge == SlideEdge.Top; set { if (value) SetEdge(SlideEdge.Top); } }
    public bool EdgeBottom { get => _edge == SlideEdge.Bottom; set { if (value) SetEdge(SlideEdge.Bottom); } }

    /// <summary>
    /// All four flags are notified because a change of edge flips two of them, the old one and the
    /// new one.
    /// </summary>
    private void SetEdge(SlideEdge e)
    {
        _edge = e;
        OnPropertyChanged(nameof(EdgeLeft));
        OnPropertyChanged(nameof(EdgeRight));
        OnPropertyChanged(nameof(EdgeTop));
        OnPropertyChanged(nameof(EdgeBottom));
    }

    private HotKeyConfig _hotKey;
    /// <summary>HotKey 버튼(클릭 후 키 입력) 콜백에서 단축키 조합을 교체 — 읽기 전용(버튼으로 변경).</summary>
    public string HotKeyDisplay => _hotKey.Display;
    public HotKeyConfig CurrentHotKey => _hotKey;
    /// <summary>
    /// HotKeyDisplay is computed from _hotKey, so it needs this explicit notification.
    /// </summary>
    public void SetHotKey(HotKeyConfig cfg)
    {
        _hotKey = cfg;
        OnPropertyChanged(nameof(HotKeyDisplay));
    }

    private bool _autoStartEnabled;
    public bool AutoStartEnabled
    {
        get => _autoStartEnabled;
        set => SetProperty(ref _autoStartEnabled, value);
    }

    private bool _closeOnLaunch;
    public bool CloseOnLaunch
    {
        get => _closeOnLaunch;
        set => SetProperty(ref _closeOnLaunch, value);
    }

    private bool _alwaysShowSearch;
    public bool AlwaysShowSearch
    {
        get => _alwaysShowSearch;
        set => SetProperty(ref _alwaysShowSearch, value);
    }

    private string _selectedTheme;
    public string SelectedTheme
    {
        get => _selectedTheme;
        set
        {
            // SetProperty returns false for an unchanged value, which skips reapplying the same
            // theme.
            if (!SetProperty(ref _selectedTheme, value)) return;
            _theme.Apply(value);                 // 실시간 미리보기
            OnPropertyChanged(nameof(IsThemeMinimal));
            OnPropertyChanged(nameof(IsThemeSoft));
            OnPropertyChanged(nameof(IsThemeDark));
        }
    }
    /// <summary>
    /// Only these three theme names select a choice. Any other stored name leaves all three false.
    /// </summary>
    public bool IsThemeMinimal => _selectedTheme == "minimal";
    public bool IsThemeSoft => _selectedTheme == "soft";
    public bool IsThemeDark => _selectedTheme == "dark";

    /// <summary>저장하지 않고 창을 닫을 때 — 변경 전 테마로 되돌린다(미리보기 원복).</summary>
    public void RevertPreview()
    {
        // Skips the reapply when the preview never moved the current theme away from the original.
        if (_theme.Current != _originalTheme) _theme.Apply(_originalTheme);
    }

    private double _panelRatio;
    public double PanelRatioPercent
    {
        // Stored as a fraction and shown as a whole percent: 0.356 displays as 36.
        get => Math.Round(_panelRatio * 100);
        // Input is divided by 100 and clamped, so 5 becomes 0.10 and 150 becomes 1.00.
        set => SetProperty(ref _panelRatio, Math.Clamp(value / 100.0, 0.10, 1.00));
    }

    private double _panelOpacity;
    public double PanelOpacityPercent
    {
        get => Math.Round(_panelOpacity * 100);
        // Same conversion with a 20% floor; e.g. 10 is stored as 0.2.
        set => SetProperty(ref _panelOpacity, Math.Clamp(value / 100.0, 0.2, 1.0));
    }

    public void Save()
    {
        // A new AppSettings is built on every save, so any member not set here takes whatever
        // default the type gives it. A blank title is stored as the default name, and any other
        // title is trimmed.
        var settings = new AppSettings
        {
            Edge = _edge,
            MonitorDeviceName = SelectedMonitor?.DeviceName,
            HotKey = _hotKey,
            PanelRatio = _panelRatio,
            PanelOpacity = _panelOpacity,
            AutoStart = AutoStartEnabled,
            Theme = SelectedTheme,
            CloseOnLaunch = CloseOnLaunch,
            AlwaysShowSearch = AlwaysShowSearch,
            PanelTitle = string.IsNullOrWhiteSpace(PanelTitle) ? "SolneRo" : PanelTitle.Trim(),
            SectionOrder = _sectionOrder
        };
        _settingsService.SaveSettings(settings);
        // The registry is written on every save, whether or not the checkbox changed.
        _autoStart.Apply(AutoStartEnabled);          // Run 레지스트리 키 반영
        // The callback receives the same object that was just saved.
        _onSaved(settings);                          // 단축키/테마는 MainWindow에 즉시 반영
    }
}
