/*
 * Holds the user's saved preferences together with their defaults. Orientation and Theme are
 * stored as the names of enum members rather than the enums themselves, so whoever reads them must
 * parse the string back. Each instance gets its own new HotKeyConfig.
 */
namespace SolneRo.Models;

public class AppSettings
{
    public bool AutoStart { get; set; } = true;
    /// <summary>실행 시 최신 버전이 있으면 자동 설치 (기본 예)</summary>
    public bool AutoUpdate { get; set; } = true;
    /// <summary>건너뜀 체크한 버전 — 건너뜀은 해당 버전 1회만 유효</summary>
    public string SkippedVersion { get; set; } = "";
    public double ShortcutsRatio { get; set; } = 0.8;
    public double ResultsRatio { get; set; } = 0.2;
    /// <summary>수동 드래그로 정한 비율 (shortcuts:results)</summary>
    public double PanelRatio { get; set; } = 0.5;
    public double PanelOpacity { get; set; } = 0.80;
    /// <summary>항상 검색창을 표시 (false면 검색할 때만)</summary>
    public bool AlwaysShowSearch { get; set; }
    /// <summary>실행 후 패널 닫기 (기본 예)</summary>
    public bool CloseOnLaunch { get; set; } = true;
    /// <summary>
    /// The default is produced by calling ToString on the enum member, so this string must stay
    /// equal to a member name that can be parsed back.
    /// </summary>
    public string Orientation { get; set; } = OrientationMode.Horizontal.ToString();
    public string Theme { get; set; } = ThemeMode.NearDark.ToString();
    public double BandThickness { get; set; } = 140;
    public double AutoHideMargin { get; set; } = 3;
    public double AnimMs { get; set; } = 180;
    public double CornerRadius { get; set; } = 16;
    public HotKeyConfig HotKey { get; set; } = new();
    public SlideEdge Edge { get; set; } = SlideEdge.Left;
    /// <summary>The monitor the panel opens on; null means the primary one.</summary>
    public string? MonitorDeviceName { get; set; }
    public string PanelTitle { get; set; } = "SolneRo";
    public List<LauncherSection> SectionOrder { get; set; } = new();
}
