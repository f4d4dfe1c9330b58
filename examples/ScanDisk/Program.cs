using System;
using System.IO;
using Reader_VHD;
using TORTEZA.FileSystemItems;
using TORTEZA.FileSystemReader;
using TORTEZA.Storage;
using TORTEZA.VMWareReader;

namespace ScanDisk
{
    /// <summary>
    /// Scans a VHD or VMDK disk image and prints its partitions, folders and files.
    /// Usage: mono ScanDisk.exe IMAGE
    /// </summary>
    internal static class Program
    {
        internal static int Main(string[] p_args)
        {
            // Exit codes: 2 for a usage error, 1 when nothing is found or reading fails, 0 on
            // success.
            if (p_args.Length != 1 || !File.Exists(p_args[0]))
            {
                Console.Error.WriteLine("usage: ScanDisk IMAGE.vhd|IMAGE.vmdk (an existing file)");
                return 2;
            }
            // An absolute path is passed on, whatever the working directory.
            string strPath = Path.GetFullPath(p_args[0]);
            StorageParams objParams = new StorageParams { FileSystemReaderParams = new FileSystemReaderParams { DriveFilePath = strPath } };
            IStorageFactory objFactory;
            // The extension test ignores case, so .VHD and .Vmdk are accepted too.
            if (strPath.EndsWith(".vhd", StringComparison.OrdinalIgnoreCase))
            {
                objFactory = new VHDReaderFactory();
            }
            else if (strPath.EndsWith(".vmdk", StringComparison.OrdinalIgnoreCase))
            {
                objFactory = new VMwareReaderFactory();
            }
            else
            {
                Console.Error.WriteLine("not a .vhd or .vmdk image: " + strPath);
                return 2;
            }

            try
            {
                IStorageReader objReader = objFactory.CreateInstance(objParams);
                // A factory answers null for a missing path; that case is reported as "nothing
                // found", not as an error.
                PartitionInfo[] arrParts = objReader == null ? null : objReader.GetPartitions();
                if (arrParts == null || arrParts.Length == 0)
                {
                    Console.WriteLine("nothing found in " + strPath);
                    return 1;
                }
                foreach (PartitionInfo objPart in arrParts)
                {
                    Console.WriteLine("partition {0} at sector {1}, {2} sectors", objPart.FileSystemType, objPart.Offset, objPart.TotalSpace);
                }
                // Handlers are attached before Scan so that every folder and file the scan reports
                // is printed.
                objReader.eFolderFound += objFolder => Console.WriteLine("folder {0}{1}", objFolder.FolderPath ?? objFolder.Name, objFolder.Deleted ? " (deleted)" : "");
                // FilePath may be null or empty; the bare name is printed then.
                objReader.eFileFound += objFile => Console.WriteLine("file   {0} {1} bytes{2}", objFile.FilePath != null && objFile.FilePath.Count > 0 ? objFile.FilePath[0] : objFile.Name, objFile.ActualSize, objFile.Deleted ? " (deleted)" : "");
                SCAN_FILTER objFilter = new SCAN_FILTER { ALL = true, EDB = true, OST = true, PST = true, BAT = true, DBX = true, EML = true, MSG = true, NSF = true, OLM = true };
                // A scan that returns false counts as nothing found and exits with 1.
                if (!objReader.Scan(new FSReaderScanParams { ScanFilter = objFilter }))
                {
                    Console.WriteLine("the scan found nothing");
                    return 1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Any failure while reading is reported on one line, and the exit code is 1.
                Console.Error.WriteLine("cannot read " + strPath + ": " + ex.Message);
                return 1;
            }
        }
    }
}
