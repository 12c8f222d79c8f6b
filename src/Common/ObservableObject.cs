/*
 * Base class for the view models: raises PropertyChanged for a member name, and SetProperty writes
 * a backing field only when the value differs, returning whether it changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolneRo.Common;

public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(name);
        return true;
    }
}
