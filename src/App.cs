/*
 * Starts the launcher as a single running instance. A second launch forwards one command to the
 * first instance and then exits. The first instance loads settings, applies auto-start and the
 * theme, and builds the panel and its view model. It then routes tray, hotkey, command-line and
 * forwarded commands to ToggleSlider and OpenSettings. The whole _settings object is replaced when
 * the settings window saves, while a ratio dragged on the panel is saved at once. Update checks
 * run at startup, unless the launch was an update result, and then every hour, with at most one
 * update dialog open at a time.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using SolneRo.Models;
using SolneRo.Services;
using SolneRo.ViewModels;
using SolneRo.Views;

namespace SolneRo;

/// <summary>Slider 메인 진입점.</summary>
public partial class App : Application
{
    private TrayIconService? _tray;
    private SettingsService _settingsService = null!;
    private MonitorService _monitorService = null!;
    private AutoStartService _autoStart = null!;
    private ThemeService _theme = null!;
    private GlobalHotKeyService? _hotKey;
    private IconExtractor _icons = null!;
    private LauncherService _launcher = null!;

    private SliderViewModel _sliderVm = null!;
    private AppSettings _settings = new();
    private SliderWindow? _slider;
    private SettingsWindow? _settingsWindow;
    private SingleInstanceService? _instance;
    private bool _updateOpen;
    private UpdateInfo? _pendingUpdate;
    private DispatcherTimer? _updateTimer;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        _instance = new SingleInstanceService();
        // The early return stops this process from creating any services or windows, so only the
        // first instance ever owns the tray icon and the hotkey.
        if (!_instance.IsFirstInstance)
        {
            _instance.SendCommand(GetCommand(e.Args));
            _instance.Dispose();
            Shutdown();
            return;
        }
        // The handler queues HandleCommand on the dispatcher, so the window work it does runs on
        // the UI thread. It is attached before StartServer is called.
        _instance.CommandReceived += cmd => Dispatcher.BeginInvoke(() => HandleCommand(cmd));
        _instance.StartServer();

        _settingsService = new SettingsService();
        _monitorService = new MonitorService();
        _autoStart = new AutoStartService();
        _icons = new IconExtractor();
        _launcher = new LauncherService();

        _settings = _settingsService.LoadSettings();
        _autoStart.Apply(_settings.AutoStart);
        _theme = new ThemeService();
        _theme.Apply(_settings.Theme);

        _slider = new SliderWindow();
        // The callback reads _settings each time it runs, so a CloseOnLaunch value saved later in
        // the settings window takes effect without rebuilding the view model.
        _sliderVm = new SliderViewModel(_settingsService, _icons, _launcher, () =>
        {
            if (_settings.CloseOnLaunch) _slider.Close(animated: true);
        });
        _slider.DataContext = _sliderVm;
        _slider.ApplySearchMode(_settings.AlwaysShowSearch);
        _slider.ApplyOpacity(_settings.PanelOpacity);
        _slider.SettingsRequested += OpenSettings;
        _slider.UpdateRequested += () =>
        {
            if (_pendingUpdate != null)
                ShowUpdateDialog(_pendingUpdate);
        };
        // 드래그로 바꾼 비율을 저장해 다음 호출 시 복원
        _slider.RatioChanged += ratio =>
        {
            // The ratio is written into the current settings object and the whole object is saved,
            // so the file always holds a complete set of settings.
            _settings.PanelRatio = ratio;
            _settingsService.SaveSettings(_settings);
        };
        // EnsureHandle creates the native window handle without showing the panel, so the hotkey
        // can attach to it before the panel is first opened.
        var hwnd = new WindowInteropHelper(_slider).EnsureHandle();

        _tray = new TrayIconService();
        _tray.ToggleRequested += ToggleSlider;
        _tray.SettingsRequested += OpenSettings;
        _tray.UpdateCheckRequested += () => CheckForUpdates(manual: true);
        _tray.ExitRequested += () => Shutdown();

        // 단축키
        _hotKey = new GlobalHotKeyService();
        _hotKey.Pressed += ToggleSlider;
        // If attaching fails, startup goes on without a hotkey, and the panel can still be toggled
        // from the tray.
        if (!_hotKey.Attach(hwnd, _settings.HotKey))
        {
            _tray.ShowBalloon("단축키 등록 실패",
                $"{_settings.HotKey.Display} 를 등록하지 못했습니다. 다른 앱이 사용 중일 수 있습니다.");
        }

        bool blocking = false;
        // Only the first flag that matches is acted on, in this order. For example, arguments
        // "--panel --settings" open only the settings window.
        if (e.Args.Any(a => a.Equals("--settings", StringComparison.OrdinalIgnoreCase)))
        {
            OpenSettings();
        }
        else if (e.Args.Any(a => a.Equals("--panel", StringComparison.OrdinalIgnoreCase)))
        {
            ToggleSlider();
        }
        else if (e.Args.Any(a => a.Equals("--update-failed", StringComparison.OrdinalIgnoreCase)))
        {
            blocking = true;  // 블로킹 화면이라 옛 버전 알림은 생략
            // The failure dialog is queued rather than shown here, so it appears after OnStartup
            // has finished.
            Dispatcher.BeginInvoke(UpdateDialog.ShowUpdateFailed);
        }
        else if (e.Args.Any(a => a.Equals("--updated", StringComparison.OrdinalIgnoreCase)))
        {
            blocking = true;
            _tray.ShowBalloon("업데이트 완료",
                $"v{UpdateService.CurrentVersion} 로 업데이트되었습니다.");
        }

        if (!blocking)
            CheckForUpdates(manual: false);

        // The hourly timer starts even after a blocking launch, so the first automatic check in
        // that case comes one hour later.
        _updateTimer = new DispatcherTimer { Interval = TimeSpan.FromHours(1) };
        _updateTimer.Tick += (_, _) => CheckForUpdates(manual: false);
        _updateTimer.Start();
    }

    /// <summary>업데이트 확인.
    /// 수동(manual=true): 항상 결과 창(없으면 "최신 버전" 알림).
    /// 자동(manual=false): 긴급 업데이트일 때만 창, 그 외에는 업데이트 메뉴만 표시.</summary>
    private async void CheckForUpdates(bool manual)
    {
        var info = await UpdateService.CheckAsync();
        // A null result is treated as meaning no newer version; an automatic check stays silent in
        // that case.
        if (info == null)
        {
            if (manual)
                _tray!.ShowBalloon("업데이트",
                    $"최신 버전입니다 (v{UpdateService.CurrentVersion}).");
            return;
        }
        // The update is kept so that the panel's UpdateRequested can reopen the dialog later.
        _pendingUpdate = info;
        _sliderVm.SetUpdateAvailable(info.Version);          // 업데이트 메뉴 표시
        if (manual || info.IsUrgent)
            ShowUpdateDialog(info);
    }

    private void ShowUpdateDialog(UpdateInfo info)
    {
        // This guard keeps an hourly check from stacking a second dialog on top of an open one.
        // The flag is cleared only when the dialog closes.
        if (_updateOpen) return;
        _updateOpen = true;
        var dlg = new UpdateDialog(info);
        dlg.Closed += (_, _) => _updateOpen = false;
        dlg.Show();
        dlg.Activate();
    }

    /// <summary>
    /// Every launch other than one with --settings is forwarded as --panel. For example, starting
    /// the app again with no arguments toggles the panel of the running instance.
    /// </summary>
    private static string GetCommand(string[] args)
    {
        if (args.Any(a => a.Equals("--settings", StringComparison.OrdinalIgnoreCase)))
            return "--settings";
        return "--panel";
    }

    private void HandleCommand(string command)
    {
        if (command.Equals("--settings", StringComparison.OrdinalIgnoreCase))
            OpenSettings();
        else
            ToggleSlider();
    }

    /// <summary>
    /// The tick starts at 0, so the first toggle always passes the debounce check.
    /// </summary>
    private long _lastToggleTick;

    private void ToggleSlider()
    {
        var now = Environment.TickCount64;
        // Example: a hotkey press at 10,000 ms and a tray click at 10,200 ms differ by 200, which
        // is below 250, so the second is ignored.
        if (now - _lastToggleTick < 250) return;   // 연속 호출 디바운스
        _lastToggleTick = now;

        if (_slider.IsOpen)
        {
            _slider.Close(animated: true);
            return;
        }

        // The view model is reloaded before opening, so the panel shows current data. Placement is
        // computed from the settings as they are now.
        _sliderVm.Reload();
        _slider.Open(_monitorService.Compute(_settings));
    }

    private void OpenSettings()
    {
        // At most one settings window exists. The Closed handler clears the field, so the next
        // call builds a new one.
        if (_settingsWindow != null)
        {
            _settingsWindow.Activate();
            return;
        }

        var vm = new SettingsViewModel(_settingsService, _monitorService, _autoStart, _theme, OnSettingsSaved);
        _settingsWindow = new SettingsWindow { DataContext = vm };
        _settingsWindow.Closed += (_, _) => _settingsWindow = null;
        _settingsWindow.Show();
        _settingsWindow.Activate();
    }

    private void OnSettingsSaved(AppSettings settings)
    {
        // The old settings are kept only so the previous hotkey can be registered again.
        var previous = _settings;
        _settings = settings;
        _theme.Apply(settings.Theme);

        // If _hotKey is null, the lifted ! of null stays null and ?? makes it false, so no balloon
        // appears. If Register returns false, the expression becomes true, the balloon is shown
        // and the previous binding is registered again.
        if (!_hotKey?.Register(settings.HotKey) ?? false)
        {
            _tray!.ShowBalloon("단축키 등록 실패",
                $"{settings.HotKey.Display} 은(는) 사용할 수 없습니다. 다른 키를 지정하세요.");
            _hotKey?.Register(previous.HotKey);
        }

        _slider.ApplySearchMode(settings.AlwaysShowSearch);
        _slider.ApplyOpacity(settings.PanelOpacity);
        _sliderVm.Reload();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _hotKey?.Dispose();
        _tray?.Dispose();
        _instance?.Dispose();
        base.OnExit(e);
    }
}
