/*
 * Base for the view models here. SetProperty stores a new value only when it differs under the
 * type's default equality, runs an optional callback, then raises PropertyChanged with the
 * caller's property name. DataStore resolves the registered IDataStore from the DependencyService
 * on every read and does not cache it.
 */
using DalneNia.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace DalneNia.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
	    private bool isBusy;
        private string title = string.Empty;

        public IDataStore DataStore => DependencyService.Get<IDataStore>();

        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }

        public string Title { get => title; set => SetProperty(ref title, value); }

        /// <summary>
        /// Returns false and raises nothing when the value is equal, so setting IsBusy to true
        /// twice notifies once. The callback runs before the notification, so listeners already see
        /// any state it updates.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The handler is read once into a local, so an unsubscribe between the null check and
            // the call cannot make it null.
            var changed = PropertyChanged;
            changed?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
