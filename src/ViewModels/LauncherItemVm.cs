/*
 * Wraps each stored LauncherItem for display. The icon and a missing-target flag are computed once
 * at construction, and the tile's command asks LauncherService to start the item. On success the
 * injected callback runs; on failure a warning shows the target and the service's error text.
 * LauncherGroupVm is just a titled list of these tiles.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using SolneRo.Common;
using SolneRo.Models;
using SolneRo.Services;

namespace SolneRo.ViewModels;

/// <summary>
/// 섹션별 묶음. 섹션 순서대로(파일/폴더/웹) 나열되며, 섹션 라벨을 영역 맨 위 제목(Toss 풍)으로 보여준다.
/// </summary>
public sealed class LauncherGroupVm
{
    public string Name { get; }
    public ObservableCollection<LauncherItemVm> Items { get; } = new();
    public LauncherGroupVm(string name) { Name = name; }
}

public sealed class LauncherItemVm : ObservableObject
{
    private readonly LauncherService _launcher;
    private readonly Action _onLaunched;

    public LauncherItemVm(LauncherItem model, IconExtractor icons, LauncherService launcher, Action onLaunched)
    {
        Model = model;
        _launcher = launcher;
        _onLaunched = onLaunched;
        Icon = icons.GetIcon(model);
        // Checked only here, so a file or folder created or deleted later is not reflected until
        // the view model is rebuilt. URLs are never flagged, and any kind other than Folder or Url
        // is tested as a file.
        Missing = model.Kind switch
        {
            LauncherItemKind.Folder => !Directory.Exists(model.Target),
            LauncherItemKind.Url => false,
            _ => !File.Exists(model.Target)
        };
        LaunchCommand = new RelayCommand(Launch); // 타일 전체가 실행 트리거(별도 버튼 없음)
    }

    /// <summary>JSON 원본 항목.</summary>
    public LauncherItem Model { get; }
    public string Title => Model.Title;
    public ImageSource? Icon { get; }
    /// <summary>호버 시 전체 경로를 보여주기 위한 툴팁.</summary>
    public string TileTooltip => Missing ? "경로를 찾을 수 없습니다:\n" + Model.Target : Model.Target;
    /// <summary>실행 시 "✕ 찾을 수 없음" 표시용. 폴더=Directory, URL=항상 유효, 그 외=File.</summary>
    public bool Missing { get; }
    public RelayCommand LaunchCommand { get; }

    private void Launch()
    {
        // The callback runs only after a launch that reports success, so a failed launch leaves
        // the panel as it was.
        if (_launcher.Launch(Model, out var error))
        {
            _onLaunched();
            return;
        }
        MessageBox.Show($"실행할 수 없습니다:\n{Model.Target}\n\n{error}", "SolneRo",
            MessageBoxButton.OK, MessageBoxImage.Warning);
    }
}
