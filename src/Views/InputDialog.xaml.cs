/*
 * Shows a modal prompt with a single text box and returns the trimmed text, or null when the
 * dialog is cancelled. The static Show sets the owner and maps DialogResult. OK closes the dialog
 * only when the text has something other than whitespace, while Escape and Cancel both set the
 * result to false.
 */
using System.Windows;
using System.Windows.Input;

namespace SolneRo.Views;

/// <summary>이름 입력용 간단한 다이얼로그</summary>
public partial class InputDialog : Window
{
    /// <summary>입력값 (앞뒤 공백 제거)</summary>
    public string? Value => Input.Text.Trim();

    public InputDialog(string prompt, string initial = "")
    {
        InitializeComponent();
        PromptText.Text = prompt;
        Input.Text = initial;
        Loaded += (_, _) => { Input.Focus(); Input.SelectAll(); };

        PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) DialogResult = false; // 취소
        };
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(Input.Text)) return;
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;

    /// <summary>입력 다이얼로그를 열고 값을 반환 (취소 시 null)</summary>
    public static string? Show(Window? owner, string prompt, string initial = "")
    {
        var dlg = new InputDialog(prompt, initial) { Owner = owner };
        // ShowDialog returns a nullable bool, so both false and null count as cancelled.
        if (dlg.ShowDialog() != true) return null;
        return dlg.Value;
    }
}
