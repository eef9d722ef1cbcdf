// A view model that lives on a GameObject (it needs the Inspector or coroutines) and tells its views which property changed.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace QuameVio.Windowing
{
    public class MonoViewModel : MonoBehaviour, IViewModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T privateBackingField, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (Equals(privateBackingField, newValue))
            {
                return false;
            }
            privateBackingField = newValue;

            OnPropertyChanged(propertyName);

            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
