using System;


namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// What a messaging folder holds; Mail is the zero value a new Folder takes.
    /// </summary>
    [Serializable]
    public enum FolderType
    {
        /// <summary>
        /// Explicit values, since the serialized form stores the number, not the name.
        /// </summary>
        Mail        = 0,
        Calendar    = 1,
        Contacts    = 2,
        Tasks       = 3,
        Notes       = 4,
        Journal     = 5,
    }
}
