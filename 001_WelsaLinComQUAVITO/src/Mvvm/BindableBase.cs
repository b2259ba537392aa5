/*
 * Base for bindable view models: Set stores a new value and raises PropertyChanged only when it
 * differs, and RaisePropertyChanged delivers the event on the main thread.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WelsaLin.Com.QUAVITO.Mvvm
{
    public class BindableBase : BindableObject, IBindable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual bool Set<T>(ref T current, T value, [CallerMemberName]string propertyName = null)
        {
            // Equal values, including two nulls, skip both the assignment and the notification.
            if (Equals(current, value))
                return false;
            current = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public virtual void RaisePropertyChanged([CallerMemberName]string propertyName = null)
        {
            // Off the main thread the event is queued with BeginInvokeOnMainThread, so handlers
            // may run after RaisePropertyChanged returns.
            if (MainThread.IsMainThread)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            else
                MainThread.BeginInvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }
    }
}
