using System;
using TORTEZA.FileSystemReader;

namespace TORTEZA.Storage
{
    /// <summary>
    /// What a storage reader is made from: the image path and the reader parameters.
    /// </summary>
    [Serializable]
    public class StorageParams
    {
        /// <summary>
        /// The only member; the image path travels as FileSystemReaderParams.DriveFilePath.
        /// </summary>
        public FileSystemReaderParams FileSystemReaderParams { get; set; }
    }
}
