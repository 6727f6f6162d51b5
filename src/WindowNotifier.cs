/*
 * Base window that implements INotifyPropertyChanged. SetField stores a value and raises
 * PropertyChanged with the calling property's name, but only when the new value differs under the
 * type's default equality, so assigning an equal value raises nothing.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.ComponentModel;

namespace LormeLix
{
    public class WindowNotifier : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
