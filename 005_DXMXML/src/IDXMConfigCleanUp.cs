namespace DXMXML
{ 
    /// <summary>
    /// Callbacck interface to allow a concrete implementation of a class to clean up
    /// lists of references.
    /// Some cases this is pointless (e.g. calc), in others its important (like events)
    /// This negates the need for the caller to know the exact class they are dealing with.
    /// DXM Config editing application hight level object .  
    /// 
    /// </summary>
    public interface IDXMConfigCleanUp
    {
        /// <summary>
        /// Must remove this object from every register usage list it joined.
        /// </summary>
        void ClearRegisterUsageLists();
    }
}
