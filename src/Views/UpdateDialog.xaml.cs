/*
 * Shows an available update and, once the user confirms, hides the buttons, reveals the progress
 * bar and hands the UpdateInfo to UpdateService.DownloadAndRelaunchAsync, which reports fractional
 * progress back through a Progress<double>. If the download throws, the user is asked whether to
 * open the manual installer download instead, and the dialog closes whatever they answer. The
 * static ShowUpdateFailed offers the same choice without needing a dialog instance.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using SolneRo.Services;

namespace SolneRo.Views;

public partial class UpdateDialog : Window
{
    private readonly UpdateInfo _info;

    public UpdateDialog(UpdateInfo info)
    {
        InitializeComponent();
        _info = info;
        TitleText.Text = info.IsUrgent ? "긴급 업데이트가 있습니다" : "새 버전이 있습니다";
        VersionText.Text = $"현재 {UpdateService.CurrentVersion}  →  최신 {info.Version}";
        // Empty or whitespace notes fall back to a fixed message. Otherwise literal "\n" escape
        // sequences and every comma become line breaks, so "Fix A, Fix B" shows as two lines.
        NotesText.Text = string.IsNullOrWhiteSpace(info.Notes) ? "안정성 및 사용성 개선." : info.Notes.Replace("\\n", "\n").Replace(",", "\n");
    }

    private void Later_Click(object sender, RoutedEventArgs e) => Close();

    private async void Update_Click(object sender, RoutedEventArgs e)
    {
        ButtonRow.Visibility = Visibility.Collapsed;
        ProgressArea.Visibility = Visibility.Visible;
        // Progress<T> captures the UI synchronization context when it is created here, so the
        // callback runs on the UI thread and may touch controls. Values are clamped to 0..1; e.g.
        // 0.25 prints "25 %" and sets the fill to a quarter of its parent Grid's ActualWidth.
        var progress = new Progress<double>(p =>
        {
            var clamped = Math.Clamp(p, 0, 1);
            PercentText.Text = $"{clamped * 100:N0} %";
            if (ProgressFill.Parent is FrameworkElement parentFe)
            {
                ProgressFill.Width = parentFe.ActualWidth * clamped;
            }
        });
        try
        {
            await UpdateService.DownloadAndRelaunchAsync(_info, progress);
            // 성공 시 앱이 재시작/종료됨
        }
        catch
        {
            var result = MessageBox.Show(
                "자동 업데이트에 실패했습니다.\n최신 설치 파일을 받아 수동으로 설치할까요?",
                "업데이트", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (result == MessageBoxResult.Yes)
            {
                OpenInstallerPage();
            }
            Close();
        }
    }

    public static void ShowUpdateFailed()
    {
        var result = MessageBox.Show(
            "자동 업데이트가 적용되지 못했습니다 (보안 프로그램·권한 문제 등).\n최신 설치 파일을 받아 수동으로 설치할까요?",
            "업데이트", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (result == MessageBoxResult.Yes)
        {
            OpenInstallerPage();
        }
    }

    private static void OpenInstallerPage()
    {
        // UseShellExecute lets the shell pick the default handler for the link. Any failure to
        // start is swallowed, so the caller still closes the dialog.
        try { Process.Start(new ProcessStartInfo("https://downloads.example/solnero/SolneRo_Setup.zip") { UseShellExecute = true }); }
        catch { }
    }
}
