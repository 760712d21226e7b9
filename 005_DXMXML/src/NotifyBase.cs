/*
 * Base for settings objects, tying together property-change notices, a general file-changed event
 * and per-property error lists. Every OnPropertyChanged call also raises FileChanged with null
 * arguments, so any notified edit marks the configuration as changed. Errors are kept in
 * ErrorCollection, keyed by property name, and reported through INotifyDataErrorInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DXMXML
{
    public class NotifyBase : INotifyPropertyChanged, INotifyDataErrorInfo, IFileChanged
    {
        /// <summary>
        /// Maps a property name to its messages, errors first and warnings after; RemoveError
        /// deletes a key once its list is empty.
        /// </summary>
        protected Dictionary<string, List<string>> ErrorCollection;

        //IFileChanged <-- Interface that gives event signifying file changed.
        //INotifyPropertyChanged <-- Interface that gives event signifying property changed.
        //INotifyDataErrorInfo <-- Interface that gives mechanism to report errors.
        /////////////////////////////////////////////////////////////////////////////////////
        public NotifyBase()
        {
            ErrorCollection = new Dictionary<string, List<string>>();
        }
        /////////////////////////////////////////////////////////////////////////////////////

        #region INotifyPropertyChanged Interface stuff
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this with no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            OnFileChanged(null);
        }

        #endregion //INotifyPropertyChanged Interface stuff

        #region IFileChanged Interface stuff
        public event EventHandler FileChanged;

        public void OnFileChanged(EventArgs e)
        {
            FileChanged?.Invoke(this, e);
        }
        #endregion //IFileChanged Interface stuff

        #region INotifyDataErrorInfo

        public IEnumerable GetErrors(string prop)
        {
            // Returns null for a blank name or for a property with no messages.
            if (string.IsNullOrWhiteSpace(prop) || !ErrorCollection.ContainsKey(prop)) return null;
            return ErrorCollection[prop];
        }
        /// <summary>
        /// AddError and RemoveError do not change this; derived classes set it themselves.
        /// </summary>
        public bool HasErrors { get; protected set; }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        protected void AddError(string prop, string errorMessage, bool isWarning = false)
        {
            if (!ErrorCollection.ContainsKey(prop)) ErrorCollection[prop] = new List<string>();

            // A repeated message is ignored and raises no ErrorsChanged.
            if (ErrorCollection[prop].Contains(errorMessage)) return;

            // Errors go to the front and warnings to the end, so the first entry is the most
            // recent error whenever one exists.
            if (isWarning)
            {
                ErrorCollection[prop].Add(errorMessage);
            }
            else
            {
                ErrorCollection[prop].Insert(0, errorMessage);
            }

            RaiseErrorsChanged(prop);
        }
        protected void RemoveError(string prop, string errorMessage)
        {
            // Raises ErrorsChanged only when a message was actually removed.
            if (ErrorCollection.ContainsKey(prop) && ErrorCollection[prop].Contains(errorMessage))
            {
                ErrorCollection[prop].Remove(errorMessage);
                if(ErrorCollection[prop].Count == 0)
                {
                    ErrorCollection.Remove(prop);
                }
                RaiseErrorsChanged(prop);
            }
        }

        protected void RaiseErrorsChanged(string prop)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(prop));
        }

        #endregion //INotifyDataErrorInfo
    }
}
