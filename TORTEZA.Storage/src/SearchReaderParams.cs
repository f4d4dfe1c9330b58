using System;
using System.Collections.Generic;
using TORTEZA.VMwareCommon;

namespace TORTEZA.Storage
{
    /// <summary>
    /// A search under chosen folders: by the date the filter names, between From and To, and by
    /// text in the file name.
    /// </summary>
    public class SearchReaderParams
    {
        /// <summary>
        /// Typed List&lt;object&gt;, so any folder object fits; nothing here checks the item types.
        /// </summary>
        public List<object> FoldersToSearch { get; set; }

        public DateFilterType FilterType { get; set; }

        public DateTime From { get; set; }

        public DateTime To { get; set; }

        public string TextToSearch { get; set; }
    }
}
