/*
 * Extends INotifyPropertyChanged with a raise method; CallerMemberName fills propertyName with the
 * calling member's name when omitted.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace WelsaLin.Com.QUAVITO.Mvvm
{
    public interface IBindable : INotifyPropertyChanged
    {
        void RaisePropertyChanged([CallerMemberName]string propertyName = null);
    }
}
