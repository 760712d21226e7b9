using System;

namespace DXMXML
{
    /// <summary>
    /// Interface for all the xml objects so they can alert their paren when
    /// any of their properties have changed
    /// </summary>
    interface IFileChanged
    { 
        /// <summary>
        /// UsesDataStoreBase raises this with null args, so handlers must accept null.
        /// </summary>
        event EventHandler FileChanged;
        void OnFileChanged(EventArgs e); 
    }
}
