/*
 * Gives derived view-models an INotifyDataErrorInfo store keyed by property name. AddError and
 * RemoveError edit ErrorCollection and raise ErrorsChanged only when a message is actually added
 * or removed. Bindings then read the current messages back through GetErrors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace DXMXML
{
    public abstract class NotifyDataErrorBase :  UsesDataStoreBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// Maps a property name to its messages, with errors placed ahead of warnings; a key exists
        /// only while its list is non-empty.
        /// </summary>
        protected Dictionary<string, List<string>> ErrorCollection;

        public NotifyDataErrorBase() : base()
        {
            ErrorCollection = new Dictionary<string, List<string>>();
        }
        public IEnumerable GetErrors(string prop)
        {
            // Blank names and properties with no recorded messages both yield null rather than an
            // empty list.
            if (string.IsNullOrWhiteSpace(prop) || !ErrorCollection.ContainsKey(prop)) return null;
            return ErrorCollection[prop];
        }

        /// <summary>
        /// Current design hides elements when has errors and encourages user to correct a mistake that may lead to false positives
        /// </summary>
        public bool HasErrors
        {
            get { return true; }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected void AddError(string prop, string errorMessage, bool isWarning)
        {
            if (!ErrorCollection.ContainsKey(prop))
            {
                ErrorCollection[prop] = new List<string>();
            }
            // Duplicate messages are ignored and raise no event, so repeated validation passes
            // don't grow the list.
            if (!ErrorCollection[prop].Contains(errorMessage))
            {
                // Warnings go to the end and errors to the front. For example, adding warning W
                // and then error E gives the order [E, W].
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
        }

        protected void RemoveError(string prop, string errorMessage)
        {
            if (ErrorCollection.ContainsKey(prop) && ErrorCollection[prop].Contains(errorMessage))
            {
                ErrorCollection[prop].Remove(errorMessage);
                // Dropping the emptied key makes GetErrors return null for that property again.
                if (ErrorCollection[prop].Count == 0) ErrorCollection.Remove(prop);
                RaiseErrorsChanged(prop);
            }
        }

        protected void RaiseErrorsChanged(string prop)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(prop));
        }
    }
}
