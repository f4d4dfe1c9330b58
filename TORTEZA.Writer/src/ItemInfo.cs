using System;

namespace TORTEZA.Writer
{
    /// <summary>
    /// One item's outcome: the writer that exported it and, once stored, the entry id the
    /// mailbox gave it.
    /// </summary>
    public class ItemInfo
    {
        #region Fields

        /// <summary>
        /// Both fields are plain strings and stay null until set.
        /// </summary>
        public string ReaderID;
        public string EntryID;

        #endregion Fields
    }
}
