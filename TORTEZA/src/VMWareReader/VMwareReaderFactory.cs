/*
 * Builds a VMware reader for storage parameters only when they name a drive file path; otherwise
 * it hands back null.
 */
using TORTEZA.FileSystemItems;
using TORTEZA.Storage;

namespace TORTEZA.VMWareReader
{
    public class VMwareReaderFactory:IStorageFactory
    {
        public override IStorageReader CreateInstance(StorageParams p_objStorageParams)
        {
            VMwareReader objVMwareReader = null;
            
            // Null parameters, null reader parameters, or a null or empty path all skip
            // construction, and the method returns null.
            if (p_objStorageParams!=null && p_objStorageParams.FileSystemReaderParams!=null && !string.IsNullOrEmpty(p_objStorageParams.FileSystemReaderParams.DriveFilePath))
            {
                objVMwareReader = GenerateInstance(p_objStorageParams);
            }
            
            
            return objVMwareReader;
        }


        internal VMwareReader GenerateInstance(StorageParams p_objStorageParams)
        {
            return new VMwareReader(p_objStorageParams.FileSystemReaderParams);

        }




    }
}
