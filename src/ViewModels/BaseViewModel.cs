/*
 * Base for view models. It raises PropertyChanged so that bound views update, and SetProperty
 * stores a field and announces it in one step. Title is the shared bound page title.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Authenticator.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        string _title = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                SetProperty(ref _title, value);
            }
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged, only when the value changes.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "")
        {
            // Uses the type's default equality, so setting an equal string or number again raises
            // nothing. The bool result lets callers raise dependent properties only on a real
            // change.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
