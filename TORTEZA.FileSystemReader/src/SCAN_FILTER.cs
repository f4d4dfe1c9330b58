using System;

namespace TORTEZA.FileSystemReader
{
    /// <summary>
    /// The file kinds a scan reports: ALL, or each kind by its extension.
    /// </summary>
    [Serializable]
    public class SCAN_FILTER
    {
        /// <summary>
        /// Public fields rather than properties; each defaults to false until set.
        /// </summary>
        public bool ALL;
        public bool EDB;
        public bool OST;
        public bool PST;
        public bool BAT;
        public bool DBX;
        public bool EML;
        public bool MSG;
        public bool NSF;
        public bool OLM;
    }
}
