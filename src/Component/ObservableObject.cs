/*
 * Base class for bindable objects. Setters call SetProperty, which stores the new value and raises
 * PropertyChanged with the caller's property name, but only when the value differs under the
 * type's default equality.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Component
{
    /// <summary>
    /// 属性变更通知基类
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            // An equal value returns false and raises no event, so assigning the same value twice
            // notifies once. Callers can use the bool to run follow-up work only on a real change.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
