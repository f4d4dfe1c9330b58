using System;

namespace TORTEZA.FileSystemReader
{
    [Serializable]
    public class FSReaderScanParams
    {
        /// <summary>
        /// SCAN_FILTER is a class, so this is null until set.
        /// </summary>
        public SCAN_FILTER ScanFilter { get; set; }
    }
}
