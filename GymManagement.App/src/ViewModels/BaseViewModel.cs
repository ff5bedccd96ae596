/*
 * Gives view models change notification: setters go through SetProperty, which writes the backing
 * field and raises PropertyChanged with the caller's property name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GymManagement.App.ViewModels;

/// <summary>
/// Base class for ViewModels providing INotifyPropertyChanged implementation
/// </summary>
public class BaseViewModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Equal values return false with no event, so setting the same value again notifies
        // nobody.
        if (Equals(field, value)) return false;
        
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
