// A plain view model that tells its views which property changed.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuameVio.Windowing
{
    public class BaseViewModel : IViewModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With CallerMemberName, a call from a property setter fills in that property's name.
        /// </summary>
        protected bool SetProperty<T>(ref T privateBackingField, T newValue, [CallerMemberName] string propertyName = null)
        {
            // The static Equals also treats two nulls as equal, so a value that has not changed
            // raises no event and the method returns false.
            if (Equals(privateBackingField, newValue))
            {
                return false;
            }
            privateBackingField = newValue;

            // The event is raised after the field is written, so handlers read the new value.
            OnPropertyChanged(propertyName);

            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the event field is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
