using System;
using TORTEZA.FileSystemItems;
using TORTEZA.Storage;
using TORTEZA.FileSystemReader;
namespace Reader_VHD
{
    /// <summary>
    /// Class to Instantiate the Reader Object for Parser Type DiskImage 
    /// and returns object for Interface IStorageReader
    /// </summary>
    public class VHDReaderFactory : IStorageFactory
    {
        /// <summary>
        /// Function to Instantiate the Reader Object for Parser Type DiskImage
        /// </summary>
        /// <param name="p_objStorageParams">Represents of class having properties and methods 
        ///                            required to create Reader object</param>
        /// <returns>Returns the IStorageReader Object</returns>
        public override IStorageReader CreateInstance(StorageParams p_objStorageParams)
        {
        
            // objVHDReader starts as null, so every failed check below falls through to the same
            // null return.
            VHDReader objVHDReader = null;

            // A null params object, null reader params or an empty drive path gives null rather
            // than an exception, so callers must check the result.
            if (p_objStorageParams != null && p_objStorageParams.FileSystemReaderParams != null
                    && !String.IsNullOrEmpty(p_objStorageParams.FileSystemReaderParams.DriveFilePath))
            {
                objVHDReader = this.GenerateInstance(p_objStorageParams);
            }
            // The concrete reader is handed back through the IStorageReader interface, and a
            // skipped creation is returned as null.
            return objVHDReader;
        }

        /// <summary>
        /// To generate Reader Instance
        /// </summary>
        /// <param name="objStorParam">Represents of class having properties and methods 
        ///                            required to create Reader object</param>
        /// <returns>Returns object of IStorageReader</returns>
        private VHDReader GenerateInstance(StorageParams objStorParam)
        {
            // Only FileSystemReaderParams is passed to the reader, not the whole StorageParams
            // object.
            return new VHDReader(objStorParam.FileSystemReaderParams);
        }
    }
}
