/*
 * Holds the panel's tile groups. Reload reads items and settings, completes the section order,
 * sets the layout orientation, and then BuildGroups turns the cached item list into filtered,
 * ordered groups. Every edit (quick add, rename, remove) follows the same cycle: load a fresh copy
 * of the stored list, change it, save it and Reload. Search only rebuilds groups from the cache.
 * URL items without an icon get one background favicon download per item id for the life of this
 * instance; a success saves the list and reloads on the UI thread.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SolneRo.Common;
using SolneRo.Models;
using SolneRo.Services;

namespace SolneRo.ViewModels;

public sealed class SliderViewModel : ObservableObject
{
    private readonly SettingsService _settingsService;
    private readonly IconExtractor _icons;
    private readonly LauncherService _launcher;
    private readonly FaviconService _favicon;
    private readonly Action _onLaunched;

    private bool _isEmpty;
    public bool IsEmpty
    {
        get => _isEmpty;
        private set => SetProperty(ref _isEmpty, value);
    }

    private string _panelTitle = "SolneRo";
    public string PanelTitle
    {
        get => _panelTitle;
        private set => SetProperty(ref _panelTitle, value);
    }

    private bool _hasUpdate;
    public bool HasUpdate
    {
        get => _hasUpdate;
        private set => SetProperty(ref _hasUpdate, value);
    }

    private string _newVersion = "";
    public string NewVersion
    {
        get => _newVersion;
        private set => SetProperty(ref _newVersion, value);
    }

    /// <summary>사용자가 [설치]를 누르기 전까지는 자동 설치하지 않는다 — 오버레이만 보여준다.</summary>
    public void SetUpdateAvailable(string version)
    {
        // Only raises the flags the overlay binds to; nothing here starts a download.
        NewVersion = version;
        HasUpdate = true;
    }

    public ObservableCollection<LauncherGroupVm> Groups { get; } = new();

    private Orientation _groupsOrientation = Orientation.Vertical;
    /// <summary>좌/우 가장자리 = 섹션(파일·폴더·웹)을 상하로 쌓는다(Vertical). 상/하 가장자리 = 가로로 나열(Horizontal).</summary>
    public Orientation GroupsOrientation
    {
        get => _groupsOrientation;
        private set => SetProperty(ref _groupsOrientation, value);
    }

    private Orientation _tilesOrientation = Orientation.Horizontal;
    /// <summary>각 소제목 아래 항목 타일 — 상/하 가장자리에서는 세로로 정렬(카드처럼).</summary>
    public Orientation TilesOrientation
    {
        get => _tilesOrientation;
        private set => SetProperty(ref _tilesOrientation, value);
    }

    /// <summary>이미 한 번 시도한 항목(파비콘이 없는 제공처에 매번 네트워크 시도하는 것을 방지).</summary>
    private readonly HashSet<string> _faviconTried = new();

    public SliderViewModel(SettingsService settingsService, IconExtractor icons, LauncherService launcher, Action onLaunched)
    {
        _settingsService = settingsService;
        _icons = icons;
        _launcher = launcher;
        _favicon = new FaviconService(settingsService.DataDirectory);
        _onLaunched = onLaunched;
        Reload();
    }

    /// <summary>트레이 메뉴 "현재 실행 중 창 추가" — 설정 창을 거치지 않고 기존 저장 구조에 바로 넣는다.</summary>
    public void QuickAdd(LauncherItem item)
    {
        var items = _settingsService.LoadItems();
        // The new item goes to the end of its section. Its Order is one past the highest stored
        // Order in the same section, e.g. files at 0, 2 and 5 give Order 6; an empty section gives 0.
        item.Order = items.Where(i => i.Kind.Section() == item.Kind.Section())
            .Select(i => i.Order + 1).DefaultIfEmpty(0).Max();
        items.Add(item);
        _settingsService.SaveItems(items);
        Reload();
    }

    /// <summary>항목 목록 창에서 이름을 바꿨을 때 — 경로/명령은 건드리지 않고 이름만 교체.</summary>
    public void RenameItem(string id, string newTitle)
    {
        // Blank names and unknown ids return without saving or reloading.
        if (string.IsNullOrWhiteSpace(newTitle)) return;
        var items = _settingsService.LoadItems();
        var target = items.FirstOrDefault(i => i.Id == id);
        if (target is null) return;
        target.Title = newTitle.Trim();
        _settingsService.SaveItems(items);
        Reload();
    }

    /// <summary>항목을 목록에서 삭제하고 저장한다.</summary>
    public void RemoveItem(string id)
    {
        var items = _settingsService.LoadItems();
        // Removes every item with that id. An unknown id still saves and reloads the unchanged
        // list.
        items.RemoveAll(i => i.Id == id);
        _settingsService.SaveItems(items);
        Reload();
    }

    /// <summary>드래그 앤 드롭으로 재배치된 항목 순서를 영구 저장.</summary>
    public void PersistSectionOrder(IReadOnlyList<string> orderedIds)
    {
        var items = _settingsService.LoadItems();
        // Each id's position becomes its Order. Ids that are not found are skipped, and items not
        // listed keep their old Order. Unlike the other edit methods this one does not call
        // Reload, so the displayed groups are not rebuilt; the saved list becomes the cache that
        // search rebuilds groups from.
        for (var i = 0; i < orderedIds.Count; i++)
        {
            var target = items.FirstOrDefault(x => x.Id == orderedIds[i]);
            if (target is not null) target.Order = i;
        }
        _settingsService.SaveItems(items);
        _allItems = items;
    }

    /// <summary>등록된 URL 항목의 파비콘을 백그라운드에서 받고, 저장 후 목록을 갱신해 아이콘이 나타나게 한다.</summary>
    private void FetchFaviconAsync(LauncherItem item)
    {
        // The blocking download runs on a thread-pool thread, not the UI thread. The fetched path
        // is written into a fresh copy of the stored list on the UI thread, where the edits run,
        // so an edit made during the download is kept; an item removed meanwhile is not saved
        // back. Reload goes through Dispatcher.Invoke because it rebuilds the bound Groups collection.
        Task.Run(() =>
        {
            var iconPath = _favicon.TryFetch(item.Target);
            if (string.IsNullOrEmpty(iconPath)) return; // 받지 못하면 기본 웹 글리프를 유지
            Application.Current?.Dispatcher.Invoke(() =>
            {
                var items = _settingsService.LoadItems();
                var target = items.FirstOrDefault(i => i.Id == item.Id);
                if (target is null) return;
                target.IconPath = iconPath;
                _settingsService.SaveItems(items);
                Reload();
            });
        });
    }

    private string _searchText = "";
    /// <summary>패널 최상단 검색창 입력 — 전체 즐겨찾기(섹션 구분 없이)에서 제목·경로를 실시간 필터(부하 거의 없음).</summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            // Null becomes an empty string, and groups are rebuilt only when the text actually
            // changed.
            if (SetProperty(ref _searchText, value ?? "")) BuildGroups();
        }
    }

    /// <summary>검색창에서 Enter를 눌렀을 때 실행할 대상 = 현재 필터 결과의 첫 항목(Enter는 검색어 변경보다 늦게 도착하므로 최신 그룹을 가리킨다).</summary>
    public LauncherItemVm? FirstItem => Groups.FirstOrDefault()?.Items.FirstOrDefault();

    /// <summary>즐겨찾기(빈 상태 한 가지)와 검색-결과 없음(다른 문구). 검색 중이면 "추가" 안내는 맞지 않는다.</summary>
    public string EmptyMessage => _searchText.Trim().Length == 0
        ? "아직 항목이 없습니다.\n오른쪽 위 + 버튼으로 추가하세요."
        : "검색 결과가 없습니다.";

    private List<LauncherItem> _allItems = new();
    private List<LauncherSection> _order = new();

    public void Reload()
    {
        // Runs after every edit and after each favicon arrives. Both stores are re-read from
        // SettingsService here, replacing the cached item list that search filters.
        _icons.Invalidate();
        _allItems = _settingsService.LoadItems();
        var settings = _settingsService.LoadSettings();
        PanelTitle = string.IsNullOrWhiteSpace(settings.PanelTitle) ? "SolneRo" : settings.PanelTitle;
        // A null SectionOrder becomes an empty list, and the loop below then appends all three
        // sections in File, Folder, Url order.
        _order = settings.SectionOrder ?? new List<LauncherSection>();
        // 설정에 빠진 섹션은 잃지 않도록 뒤에 보충
        foreach (var s in new[] { LauncherSection.File, LauncherSection.Folder, LauncherSection.Url })
            if (!_order.Contains(s)) _order.Add(s);

        // 검색창 입력은 BuildGroups가 _allItems와 _order를 그대로 쓰므로 여기서 따로 다시 부를 필요 없다.
        var horizontal = settings.Edge is SlideEdge.Top or SlideEdge.Bottom;
        // Top and Bottom edges lay groups side by side with tiles stacked inside each; Left and
        // Right do the reverse.
        GroupsOrientation = horizontal ? Orientation.Horizontal : Orientation.Vertical;
        TilesOrientation = horizontal ? Orientation.Vertical : Orientation.Horizontal;
        BuildGroups();

        // 파비콘이 아직 없는 URL 항목만 최초 1회 백그라운드로 받는다(목록을 다시 열 때마다 새로 시도하지 않음).
        foreach (var item in _allItems)
        {
            // Skips non-URL items and items that already have an icon. _faviconTried.Add returns
            // false for an id already attempted, so each id is tried once.
            if (item.Kind != LauncherItemKind.Url || !string.IsNullOrEmpty(item.IconPath)) continue;
            if (!_faviconTried.Add(item.Id)) continue;
            FetchFaviconAsync(item);
        }
    }

    /// <summary>
    /// Runs on every search change. The trimmed query matches title or target case-insensitively,
    /// e.g. "doc" matches "My Documents", and an empty query keeps everything. Sections with no
    /// matches are left out, so Groups can hold fewer than three entries.
    /// </summary>
    private void BuildGroups()
    {
        Groups.Clear();
        var q = _searchText.Trim();
        var total = 0;
        foreach (var section in _order)
        {
            // 각 소제목 아래 항목은 Order 순으로 정렬.
            var entries = _allItems
                .Where(i => i.Kind.Section() == section
                            && (q.Length == 0
                                || i.Title.Contains(q, StringComparison.OrdinalIgnoreCase)
                                || (i.Target?.Contains(q, StringComparison.OrdinalIgnoreCase) ?? false)))
                .OrderBy(i => i.Order)
                .ToList();
            if (entries.Count == 0) continue;
            var group = new LauncherGroupVm(section.Label());
            foreach (var item in entries)
            {
                group.Items.Add(new LauncherItemVm(item, _icons, _launcher, _onLaunched));
                total++;
            }
            Groups.Add(group);
        }
        // IsEmpty counts tiles across all groups. FirstItem and EmptyMessage are computed, so they
        // are notified explicitly after Groups and the search text change.
        IsEmpty = total == 0;
        OnPropertyChanged(nameof(FirstItem));
        OnPropertyChanged(nameof(EmptyMessage));
    }
}
