using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using TORTEZA.FileSystemItems;
using TORTEZA.FileSystemReader;
using TORTEZA.Storage;
using TORTEZA.VMReader;
using TORTEZA.VMwareCommon;
using TORTEZA.VMwareCommonStructures;
using TORTEZA.VMWareReader;
using Xunit;

namespace TORTEZA.Tests
{
    /// <summary>
    /// The FAT32 disk of tests/data as monolithicSparse and monolithicFlat VMDK storage.
    /// The reader's constructor stops at the key check; the tests do the rest of it behind the check.
    /// </summary>
    public class VMwareReaderTests
    {
        const BindingFlags NonPublic = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// The modified time every copied file must report.
        /// </summary>
        static readonly DateTime Stamp = new DateTime(2020, 5, 17, 10, 20, 30);

        /// <summary>What make-fat32-images.sh copied in.</summary>
        static readonly Dictionary<string, byte[]> Copied = new Dictionary<string, byte[]>
        {
            { "README.TXT", Encoding.ASCII.GetBytes("Hello from the FAT32 test disk.\n") },
            { "A long file name for the test.txt", Encoding.ASCII.GetBytes("A file with a long name.\n") },
            { "BIG.BIN", Enumerable.Range(0, 1500000).Select(i => (byte)((i * 7L + 3) % 251)).ToArray() },
            { "MAIL.PST", Encoding.ASCII.GetBytes("!BDN fake pst\n") },
            { "NOTE.TXT", Encoding.ASCII.GetBytes("Note in DOCS.\n") },
            { "DEEP.TXT", Encoding.ASCII.GetBytes("Deep in DOCS/SUB.\n") },
        };

        static VMwareReader Create(string p_strVmdk, out FileSystemReaderParams p_objParams)
        {
            p_objParams = new FileSystemReaderParams { DriveFilePath = p_strVmdk };
            // The factory's reader stops after the key check, with no file system readers set up.
            return (VMwareReader)new VMwareReaderFactory().CreateInstance(new StorageParams { FileSystemReaderParams = p_objParams });
        }

        /// <summary>The factory's reader, then the rest of its constructor as it runs behind the key check.</summary>
        static VMwareReader Open(string p_strFolder, string p_strVmdk, bool p_blSparse)
        {
            FileSystemReaderParams objParams;
            VMwareReader objReader = Create(Path.Combine(p_strFolder, p_strVmdk), out objParams);
            DiskInfoParams objInfo = new DiskInfoParams(p_strFolder);
            object[] objArgs = { objInfo, null };
            // Fills objInfo from the descriptor the same way the factory does.
            Assert.True((bool)typeof(VMReaderFactory).GetMethod("getVMDiskType", NonPublic).Invoke(new VMReaderFactory(), objArgs));
            VMReaderManager objMgr = p_blSparse ? (VMReaderManager)new MonolithicSparse(objInfo) : new MonolithicFlat(objInfo);
            // Scanning goes through the extent's data file, not the descriptor: the sparse .vmdk
            // itself, or the -flat file.
            objParams.DriveFilePath = p_strFolder + Path.DirectorySeparatorChar + ((VMExtent)objMgr.GetVMExtents()[0]).FileName;
            // Streams and the manager are set up before InitializeFileSystemReaders, in the order
            // the constructor uses behind the key check.
            StreamObjects.CreateInstance(objParams.DriveFilePath);
            VMStreamObjects.CreateInstance();
            VMStreamObjects.SetVMReaderMgr(objMgr);
            typeof(VMwareReader).GetMethod("InitializeFileSystemReaders", NonPublic).Invoke(objReader, new object[] { objParams });
            return objReader;
        }

        static FSReaderScanParams All()
        {
            return new FSReaderScanParams { ScanFilter = new SCAN_FILTER { ALL = true } };
        }

        /// <summary>A file's content as its VMDK stream gives it at its Offsets and Sizes.</summary>
        static byte[] Content(SysFile p_objFile)
        {
            List<byte> lstData = new List<byte>();
            // Stops when the runs run out or ActualSize is reached. The last run can go past the
            // file's end, so the result is trimmed to ActualSize.
            for (int i = 0; i < p_objFile.Offsets.Count && lstData.Count < p_objFile.ActualSize; i++)
            {
                byte[] btBuffer;
                int intRead = p_objFile.VMReaderStream.Read(out btBuffer, p_objFile.Offsets[i], (int)p_objFile.Sizes[i]);
                // Read can return fewer bytes than asked, so only intRead bytes are kept.
                lstData.AddRange(btBuffer.Take(intRead));
            }
            return lstData.Take((int)p_objFile.ActualSize).ToArray();
        }

        [Theory]
        [InlineData(true, new[] { "fat32-sparse.vmdk" })]
        [InlineData(false, new[] { "fat32-flat.vmdk", "fat32-flat-flat.vmdk" })]
        public void ScansVmdkStorage(bool p_blSparse, string[] p_strImages)
        {
            string strFolder = TestImages.Unpack(p_strImages);
            try
            {
                VMwareReader objReader = Open(strFolder, p_strImages[0], p_blSparse);
                List<SysFile> lstFiles = new List<SysFile>();
                List<SysFolder> lstFolders = new List<SysFolder>();
                // Handlers as a caller's: not serializable, and not saved with the scan.
                objReader.eFileFound += f => lstFiles.Add(f);
                objReader.eFolderFound += f => lstFolders.Add(f);

                Assert.True(objReader.Scan(All()));
                FileSystemItems.PartitionInfo objPart = Assert.Single(objReader.GetPartitions());
                Assert.Equal(FileSystemType.FAT32, objPart.FileSystemType);
                // Partition start and size are in sectors: 2048 and 79872.
                Assert.Equal(2048, objPart.Offset);
                Assert.Equal(79872, objPart.TotalSpace);

                // Every name in Copied must be found. Other names, such as the deleted file, may
                // also be there.
                Assert.Subset(new HashSet<string>(lstFiles.Select(f => f.Name)), new HashSet<string>(Copied.Keys));
                foreach (SysFile objFile in lstFiles.Where(f => Copied.ContainsKey(f.Name)))
                {
                    Assert.False(objFile.Deleted);
                    Assert.Equal(Stamp, objFile.Modified);
                    Assert.Equal(Copied[objFile.Name], Content(objFile));
                }
                SysFile objGone = Assert.Single(lstFiles, f => f.Deleted);
                Assert.Equal(Enumerable.Repeat((byte)'g', 3000), Content(objGone));

                SysFile objReadme = lstFiles.Single(f => f.Name == "README.TXT");
                SysFolder objDocs = lstFolders.Single(f => f.Name == "DOCS");
                // There is no root folder object, so its ID is built from DOCS's parent node
                // number and reader ID.
                FolderID objRoot = new FolderID { FolderNodeNumber = objDocs.ParentFolderID, ReaderID = objDocs.FolderID.ReaderID };
                Assert.Single(objReader.GetSubFolders(objRoot), f => f.Name == "DOCS");
                Assert.Equal("SUB", Assert.Single(objReader.GetSubFolders(objDocs.FolderID)).Name);
                lstFiles.Clear();
                Assert.True(objReader.GetFolderFiles(objDocs.FolderID));
                Assert.Equal("NOTE.TXT", Assert.Single(lstFiles).Name);
                Assert.Same(objReadme, Assert.Single(objReader.GetFiles(new[] { objReadme.FileID })));

                lstFiles.Clear();
                SearchReaderParams objSearch = new SearchReaderParams { FoldersToSearch = new List<object> { objDocs },
                    FilterType = DateFilterType.Modified, From = Stamp.Date, To = Stamp.Date.AddDays(1), TextToSearch = "note" };
                objReader.Search(objSearch);
                Assert.Equal("NOTE.TXT", Assert.Single(lstFiles).Name);
                objSearch.From = Stamp.AddDays(1);
                objSearch.To = Stamp.AddDays(2);
                objReader.Search(objSearch);
                // The next day's range finds nothing, so the list still holds only the earlier
                // NOTE.TXT.
                Assert.Single(lstFiles);

                lstFiles.Clear();
                objReader.GetAllFiles();
                // Seven files, one more than Copied holds.
                Assert.Equal(7, lstFiles.Count);

                string strSaved = Path.Combine(strFolder, "scan.bin");
                Assert.True(objReader.Serialize(strSaved));
                FileSystemReaderParams objParams;
                VMwareReader objRestored = Create(Path.Combine(strFolder, p_strImages[0]), out objParams);
                Assert.True(objRestored.DeSerialize(strSaved));
                Assert.Equal("DOCS", Assert.Single(objRestored.GetSubFolders(objRoot), f => f.Name == "DOCS").Name);
                Assert.Equal("README.TXT", Assert.Single(objRestored.GetFiles(new[] { objReadme.FileID })).Name);
                // A reader made with the parameterless constructor can restore a saved scan too.
                VMwareReader objBare = new VMwareReader();
                Assert.True(objBare.DeSerialize(strSaved));
                Assert.Single(objBare.GetSubFolders(objRoot), f => f.Name == "DOCS");
                // A saved file holding a type that no scan holds is refused.
                using (FileStream objOut = File.Create(strSaved))
                    new BinaryFormatter().Serialize(objOut, new List<object> { new StringBuilder("x") });
                Assert.False(objBare.DeSerialize(strSaved));

                // After StopScan, Scan returns false and raises nothing.
                objReader.StopScan();
                lstFiles.Clear();
                Assert.False(objReader.Scan(All()));
                Assert.Empty(lstFiles);
            }
            finally
            {
                Directory.Delete(strFolder, true);
            }
        }

        [Fact]
        public void SparseFileRunsFollowTheGrainTable()
        {
            string strFolder = TestImages.Unpack("fat32-sparse.vmdk");
            try
            {
                VMwareReader objReader = Open(strFolder, "fat32-sparse.vmdk", true);
                List<SysFile> lstFiles = new List<SysFile>();
                objReader.eFileFound += lstFiles.Add;
                Assert.True(objReader.Scan(All()));

                // The grain table of the image, read here on its own: header gdOffset, GD[0], GT.
                byte[] btImage = File.ReadAllBytes(Path.Combine(strFolder, "fat32-sparse.vmdk"));
                // Header byte 56 is gdOffset, in sectors. GD[0] gives the first grain table's
                // sector, and lngGT is its byte offset.
                long lngGT = BitConverter.ToUInt32(btImage, (int)BitConverter.ToInt64(btImage, 56) * 512) * 512L;
                // Grains are 64 KiB, and each GT entry is 4 bytes holding a sector. Example: v =
                // 1048576 is grain 16, read from lngGT + 64.
                Func<long, long> Grain = v => BitConverter.ToUInt32(btImage, (int)(lngGT + v / 65536 * 4)) * 512L;
                Assert.Equal(Grain(2048 * 512), ((IFileSystemReader)objReader.FileSystemReaderLst[0]).PartitionOffset);

                // BIG.BIN lies in two runs: cluster 4 (data area at sector 1262 of the partition),
                // then 2929 whole clusters from cluster 15, 2560 bytes before its grain ends. Each
                // run goes on grain by grain to its end.
                SysFile objBig = lstFiles.Single(f => f.Name == "BIG.BIN");
                List<long> lstOffsets = new List<long>(), lstSizes = new List<long>();
                // Each run is {first cluster, length in bytes}, with 512-byte clusters numbered
                // from 2. 1 + 2929 clusters = 1500160 bytes, which covers the file's 1500000
                // bytes.
                foreach (long[] arrRun in new[] { new long[] { 4, 512 }, new long[] { 15, 2929 * 512 } })
                    for (long v = 2048 * 512 + 1262 * 512 + (arrRun[0] - 2) * 512, lngEnd = v + arrRun[1]; v < lngEnd; v += lstSizes.Last())
                    {
                        // Each piece starts at its grain's offset in the image plus v's offset
                        // inside that grain. It ends at the grain's end or the run's end,
                        // whichever comes first.
                        lstOffsets.Add(Grain(v) + v % 65536);
                        lstSizes.Add(Math.Min(65536 - v % 65536, lngEnd - v));
                    }
                // The second run starts at v = 1701376, and 1701376 % 65536 = 62976. That leaves
                // 2560 bytes in its grain, so the second piece is 2560 bytes long.
                Assert.Equal(2560, lstSizes[1]);
                Assert.Equal(lstOffsets, objBig.Offsets);
                Assert.Equal(lstSizes, objBig.Sizes);
            }
            finally
            {
                Directory.Delete(strFolder, true);
            }
        }

        [Fact]
        public void PartitionInTheSecondSlotIsScannedFromItsOwnStart()
        {
            string strFolder = TestImages.Unpack("fat32-slot2-sparse.vmdk");
            try
            {
                VMwareReader objReader = Open(strFolder, "fat32-slot2-sparse.vmdk", true);
                List<SysFile> lstFiles = new List<SysFile>();
                objReader.eFileFound += lstFiles.Add;
                Assert.True(objReader.Scan(All()));
                // Only the partition in the second slot is found, and it carries that slot's
                // label.
                Assert.Equal("Partition1", Assert.Single(objReader.GetPartitions()).PartitionLabel);
                Assert.Equal(Copied["BIG.BIN"], Content(lstFiles.Single(f => f.Name == "BIG.BIN")));
            }
            finally
            {
                Directory.Delete(strFolder, true);
            }
        }

        [Fact]
        public void FactoryReaderStopsAtTheRefusedKey()
        {
            // Empty params give no reader at all.
            Assert.Null(new VMwareReaderFactory().CreateInstance(new StorageParams()));
            string strFolder = TestImages.Unpack("fat32-sparse.vmdk");
            try
            {
                FileSystemReaderParams objParams;
                VMwareReader objReader = Create(Path.Combine(strFolder, "fat32-sparse.vmdk"), out objParams);
                Assert.NotNull(objReader);
                // The reader exists but holds no file system readers, so it has no partitions to
                // scan.
                Assert.Empty(objReader.FileSystemReaderLst);
                Assert.Empty(objReader.GetPartitions());
                Assert.False(objReader.Scan(All()));
            }
            finally
            {
                Directory.Delete(strFolder, true);
            }
        }
    }
}
