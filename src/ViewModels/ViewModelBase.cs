/*
 * Base view model that raises property-change notifications, runs two separate validation paths,
 * and resolves folder paths. In the first path, ValidItem reads the overridable indexer, where an
 * empty string means valid, and collects the messages it returns. In the second path, a
 * per-property error dictionary backs HasErrors and GetErrors, and every add or remove raises
 * ErrorsChanged. ValidationDone events from rules are forwarded as IsValidChanged, and property
 * changes re-run GetIsValid unless gettingIsValid is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;

namespace SoldaNex.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged

    {
        #region Public and Internal Properties

        //Entire form validity 
        public event IsValidChangedHandler IsValidChanged;

        //Field  validity   
        public event PropertyChangedEventHandler PropertyChanged;
        internal void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Subclasses override this to return the error message for a property; the base returns
        /// "", which ValidItem treats as valid.
        /// </summary>
        public virtual string this[string columnName]
        {
            get { return ""; }     
        }
        public string Error => "";
        /// <summary>
        /// For example, if this["Name"] returns "required" and path is "Item 2: ", then "Item 2:
        /// required" is appended and false is returned; errorMessages must not be null.
        /// </summary>
        internal bool ValidItem(string propertyName, ref List<string> errorMessages, string path)
        {
            bool valid = true;
            string error = this[propertyName];
            if (error != "")
            {
                valid = false;
                errorMessages.Add(path + error);
                OnPropertyChanged(propertyName);
            }
            return valid;
        }
        public virtual bool GetIsValid(ref List<string> ErrorMessages, string path, int number = 0)
        {
            return true;
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        public bool HasErrors
        {
            get => errors.Count > 0;
        }
        private readonly Dictionary<string, List<string>> errors = new();

        // Binding controls check HasErrors and call this to get error messages 
        public IEnumerable GetErrors(string propertyName)
        {
            // When the property has no entry, TryGetValue leaves errorsList null, so callers get
            // null rather than an empty sequence.
            errors.TryGetValue(propertyName, out List<string> errorsList);
            return errorsList;
        }
        internal void AddError(string propertyName, string messageText)
        {
            if (errors.TryGetValue(propertyName, out List<string> errorsList))
            {
                // A repeated message for the same property is not stored twice, but ErrorsChanged
                // is still raised below.
                if (!errorsList.Contains(messageText))
                    errorsList.Add(messageText);
            }
            else  // if we don't already have an errors list for the property, create one
            {
                errorsList = new List<string> { messageText };
                errors.Add(propertyName, errorsList);
            }
            OnErrorsChanged(propertyName);
        }
        internal void RemoveError(string propertyName)
        {
            // Drops every message for the property at once; removing a property with no entry is
            // harmless and still raises ErrorsChanged.
            errors.Remove(propertyName);
            OnErrorsChanged(propertyName);
        }
        internal void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Subscribes rules as they are added and unsubscribes them as they are removed, so only
        /// rules in the collection forward ValidationDone; any item that is not an IViewModelUIRule
        /// makes the cast throw.
        /// </summary>
        private void Rules_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (IViewModelUIRule item in e.NewItems)
                {
                    item.ValidationDone += ViewModel_ValidationDone;
                }
            }
            if (e.OldItems != null)
            {
                foreach (IViewModelUIRule item in e.OldItems)
                {
                    item.ValidationDone -= ViewModel_ValidationDone;
                }
            }
        }
        public virtual void ViewModel_ValidationDone(object sender, ViewModelUIValidationEventArgs e)
        {
            
            IsValidChanged?.Invoke(this, e);
            
        }
        internal void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // While gettingIsValid is true, property changes do not start another validation pass.
            if (!gettingIsValid)
            {
                GetIsValid();
            }
        }
        public virtual void GetIsValid()
        {

        }
        internal bool gettingIsValid = false;
        #endregion Public and Internal Properties

        public static string GetFolderPath(MainWindowViewModel mainVM, string folderName)
        {
            string mypath;
            // A null or empty HomeFolder falls back to Documents\PSAman; a folderName of "Logs"
            // then gives Documents\PSAman\Logs, and an empty folderName returns the base folder
            // itself.
            if (mainVM.HomeFolder == null || mainVM.HomeFolder == "")
            {
                mypath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "PSAman");
            }
            else
            {
                mypath = mainVM.HomeFolder;
            }
            if (folderName != "")
            {
                mypath = Path.Combine(mypath, folderName);
            }
            return mypath;
        }
    }
}
