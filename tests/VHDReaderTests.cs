using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Reader_VHD;
using TORTEZA.FileSystemItems;
using TORTEZA.FileSystemReader;
using TORTEZA.Storage;
using TORTEZA.VMwareCommon;
using Xunit;

namespace TORTEZA.Tests
{
    /// <summary>
    /// The FAT32 disk of tests/data/make-fat32-images.sh as fixed and dynamic VHD (qemu-img),
    /// driven through VHDReaderFactory and IStorageReader. The reader keeps its image in a static,
    /// so every test here opens one image at a time.
    /// </summary>
    public class VHDReaderTests : IDisposable
    {
        static readonly DateTime Stamp = new DateTime(2020, 5, 17, 10, 20, 30);
        /// <summary>
        /// xUnit makes a new instance for each test, so each test unpacks its own copies and
        /// Dispose deletes them.
        /// </summary>
        readonly string m_strFolder = TestImages.Unpack("fat32-fixed.vhd", "fat32-dynamic.vhd", "fat32-high.vhd");
        readonly List<SysFile> m_lstFiles = new List<SysFile>();
        readonly List<SysFolder> m_lstFolders = new List<SysFolder>();

        public void Dispose()
        {
            Directory.Delete(m_strFolder, true);
        }

        IStorageReader Open(string p_strName)
        {
            IStorageReader objReader = new VHDReaderFactory().CreateInstance(new StorageParams
            {
                FileSystemReaderParams = new FileSystemReaderParams { DriveFilePath = Path.Combine(m_strFolder, p_strName) }
            });
            // Every reader opened here, the restored one included, feeds the same two lists. Tests
            // clear them before counting.
            objReader.eFileFound += f => m_lstFiles.Add(f);
            objReader.eFolderFound += f => m_lstFolders.Add(f);
            return objReader;
        }

        IStorageReader Scanned(string p_strName)
        {
            IStorageReader objReader = Open(p_strName);
            Assert.True(objReader.Scan(new FSReaderScanParams { ScanFilter = new SCAN_FILTER { ALL = true } }));
            return objReader;
        }

        SysFile Found(string p_strName)
        {
            return m_lstFiles.First(f => f.Name == p_strName);
        }

        SysFolder Root()
        {
            // The root is the folder that README.TXT sits in.
            long lngRoot = Found("README.TXT").ParentFolderIDs[0].FolderNodeNumber;
            return m_lstFolders.Single(f => f.FolderID.FolderNodeNumber == lngRoot);
        }

        /// <summary>The file's bytes as its Offsets and Sizes place them in the VHD file.</summary>
        byte[] AtOffsets(string p_strName, SysFile p_objFile)
        {
            // Runs are read in order and joined. The last run may reach past the file's end, so
            // the result is cut to ActualSize.
            var objOut = new MemoryStream();
            using (FileStream objImage = File.OpenRead(Path.Combine(m_strFolder, p_strName)))
            {
                for (int i = 0; i < p_objFile.Offsets.Count; i++)
                {
                    var btRun = new byte[p_objFile.Sizes[i]];
                    objImage.Position = p_objFile.Offsets[i];
                    objImage.Read(btRun, 0, btRun.Length);
                    objOut.Write(btRun, 0, btRun.Length);
                }
            }
            return objOut.ToArray().Take((int)p_objFile.ActualSize).ToArray();
        }

        string[] Searched(IStorageReader p_objReader, DateFilterType p_enType, DateTime p_dtFrom, DateTime p_dtTo,
            string p_strText, params SysFolder[] p_arrFolders)
        {
            // The list is cleared first, so only the hits of this search are returned.
            m_lstFiles.Clear();
            p_objReader.Search(new SearchReaderParams
            {
                FoldersToSearch = p_arrFolders.Cast<object>().ToList(),
                FilterType = p_enType,
                From = p_dtFrom,
                To = p_dtTo,
                TextToSearch = p_strText
            });
            return m_lstFiles.Select(f => f.Name).ToArray();
        }

        static string[] Sorted(IEnumerable<string> p_objNames)
        {
            return p_objNames.OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// This is 1,500,000 bytes of (i * 7 + 3) mod 251. The pattern does not repeat on a
        /// 512-byte or 2 MiB boundary, so a run read from the wrong place shows up as a mismatch.
        /// </summary>
        static readonly byte[] Big = Enumerable.Range(0, 1500000).Select(i => (byte)((i * 7L + 3) % 251)).ToArray();

        #region Open, scan, browse, read, search and restore

        [Theory]
        [InlineData("fat32-fixed.vhd")]
        [InlineData("fat32-dynamic.vhd")]
        public void OpensScansBrowsesReadsSearchesAndRestoresTheImage(string p_strName)
        {
            IStorageReader objReader = Open(p_strName);
            PartitionInfo objPart = objReader.GetPartitions().Single();
            Assert.Equal(FileSystemType.FAT32, objPart.FileSystemType);
            // The offset is in sectors, so 2048 sectors is 1 MiB into the disk.
            Assert.Equal(2048, objPart.Offset);

            Assert.True(objReader.Scan(new FSReaderScanParams { ScanFilter = new SCAN_FILTER { ALL = true } }));
            Assert.Equal(new[] { "A long file name for the test.txt", "BIG.BIN", "DEEP.TXT", "MAIL.PST", "NOTE.TXT", "README.TXT" },
                Sorted(m_lstFiles.Where(f => !f.Deleted).Select(f => f.Name)));
            Assert.Equal(3000, m_lstFiles.Single(f => f.Deleted).ActualSize);
            // The "." entries are left out, so only named folders count.
            Assert.Equal(new[] { "DOCS", "SUB" }, Sorted(m_lstFolders.Select(f => f.Name).Where(s => s != ".")));
            SysFile objBig = Found("BIG.BIN");
            Assert.Equal(Big, AtOffsets(p_strName, objBig));

            SysFolder objRoot = Root(), objDocs = m_lstFolders.Single(f => f.Name == "DOCS");
            m_lstFiles.Clear();
            Assert.True(objReader.GetFolderFiles(objDocs.FolderID));
            Assert.Equal("NOTE.TXT", m_lstFiles.Single().Name);
            Assert.Equal("SUB", objReader.GetSubFolders(objDocs.FolderID).Single().Name);
            // GetFiles hands back the same instance that was raised during the scan.
            Assert.Same(objBig, objReader.GetFiles(new[] { objBig.FileID }).Single());

            var objVhd = (VHDReader)objReader;
            byte[] btData;
            Assert.Equal(1500000, objVhd.Read(objBig.FileID, out btData, 0, 1500000));
            Assert.Equal(Big, btData);
            objVhd.FileToPreview = objBig;
            // Without a file ID, Read takes the file set in FileToPreview.
            Assert.Equal(1000, objVhd.Read(out btData, 0, 1000));
            Assert.Equal(Big.Take(1000), btData);

            SysFolder objSub = m_lstFolders.Single(f => f.Name == "SUB");
            Assert.Equal(new[] { "README.TXT" }, Searched(objReader, DateFilterType.None, Stamp, Stamp, "readme", objRoot, objDocs));
            foreach (DateFilterType enType in new[] { DateFilterType.Created, DateFilterType.Modified, DateFilterType.LastAccess })
                Assert.Equal(new[] { "DEEP.TXT" }, Searched(objReader, enType, Stamp.Date, Stamp, null, objSub));

            m_lstFiles.Clear();
            objReader.GetAllFiles();
            Assert.Equal(Big, AtOffsets(p_strName, m_lstFiles.Single(f => f.Name == "BIG.BIN")));
            // That is the six live files plus the deleted one.
            Assert.Equal(7, m_lstFiles.Count);

            string strSaved = Path.Combine(m_strFolder, "scan.bin");
            Assert.True(objReader.Serialize(strSaved));
            IStorageReader objRestored = Open(p_strName);
            Assert.True(objRestored.DeSerialize(strSaved));
            m_lstFiles.Clear();
            Assert.True(objRestored.GetFolderFiles(objDocs.FolderID));
            Assert.Equal("NOTE.TXT", m_lstFiles.Single().Name);
            Assert.Equal("BIG.BIN", objRestored.GetFiles(new[] { objBig.FileID }).Single().Name);
            // Starting at 1499000 and reading 1000 bytes ends exactly at the last of the 1,500,000
            // bytes.
            Assert.Equal(1000, ((VHDReader)objRestored).Read(objBig.FileID, out btData, 1499000, 1000));
            Assert.Equal(Big.Skip(1499000), btData);

            // After StopScan, the restored reader refuses to scan and raises no file.
            objRestored.StopScan();
            m_lstFiles.Clear();
            Assert.False(objRestored.Scan(new FSReaderScanParams { ScanFilter = new SCAN_FILTER { ALL = true } }));
            Assert.Empty(m_lstFiles);

            // Without a DriveFilePath, the factory returns no reader.
            Assert.Null(new VHDReaderFactory().CreateInstance(new StorageParams { FileSystemReaderParams = new FileSystemReaderParams() }));
        }

        #endregion

        #region Rules

        [Fact]
        public void DynamicImageMapsEveryReadThroughItsBlockTable()
        {
            Scanned("fat32-fixed.vhd");
            var objFixed = m_lstFiles.ToDictionary(f => f.Name, f => AtOffsets("fat32-fixed.vhd", f));
            m_lstFiles.Clear();

            var objReader = (VHDReader)Scanned("fat32-dynamic.vhd");
            Assert.Equal(objFixed.Keys.OrderBy(s => s), m_lstFiles.Select(f => f.Name).OrderBy(s => s));
            foreach (SysFile objFile in m_lstFiles.ToList())
            {
                byte[] btData;
                Assert.Equal(objFixed[objFile.Name], AtOffsets("fat32-dynamic.vhd", objFile));
                // Directory entries and FAT entries lie inside sectors: Read finds the file from them.
                if (!objFile.Deleted)
                {
                    Assert.Equal((int)objFile.ActualSize, objReader.Read(objFile.FileID, out btData, 0, (int)objFile.ActualSize));
                    Assert.Equal(objFixed[objFile.Name], btData);
                }
            }

            // BIG.BIN: cluster 4, then clusters 15 on (2929 whole clusters), cut where the first 2 MiB block ends.
            SysFile objBig = Found("BIG.BIN");
            // 1500000 bytes need 2930 clusters of 512 bytes: cluster 4, then 2929 clusters
            // (1499648 bytes) from cluster 15. The second run stops at the block end after 2097152
            // - 1701376 = 395776 bytes, and the third run holds the other 1103872.
            Assert.Equal(new long[] { 512, 2097152 - 1701376, 2929 * 512 - (2097152 - 1701376) }, objBig.Sizes);
        }

        [Fact]
        public void DynamicImageReadsAPartitionPast4GiBWithClustersAcrossBlockEnds()
        {
            // fat32-high.vhd: the partition starts at sector 8388671, 63 sectors into block 2048; 1 KiB clusters.
            var objReader = (VHDReader)Scanned("fat32-high.vhd");
            Assert.Equal(8388671, objReader.GetPartitions().Single().Offset);
            // A 2 MiB block holds 4096 sectors, and 2048 × 4096 + 63 = 8388671. So the boot sector
            // lies 63 sectors into block 2048, wherever the table places that block in the file.
            var objBoot = new SysFile { ActualSize = 512, Offsets = new List<long> { objReader.ReadOffsetFromBlockAllocationTable(2048) + 63 * 512 }, Sizes = new List<long> { 512 } };
            // A FAT32 boot sector holds the text "FAT32" in its type field at byte 82.
            Assert.Equal("FAT32", Encoding.ASCII.GetString(AtOffsets("fat32-high.vhd", objBoot), 82, 5));

            SysFile objBig = Found("BIG.BIN");
            Assert.Equal(Big, AtOffsets("fat32-high.vhd", objBig));
            byte[] btData;
            Assert.Equal(1500000, objReader.Read(objBig.FileID, out btData, 0, 1500000));
            Assert.Equal(Big, btData);
            // README.TXT holds 32 bytes.
            Assert.Equal(32, objReader.Read(Found("README.TXT").FileID, out btData, 0, 32));
            Assert.Equal("Hello from the FAT32 test disk.\n", Encoding.ASCII.GetString(btData));
        }

        [Fact]
        public void SearchComparesTheDateTheFilterNamesWithinInclusiveBounds()
        {
            IStorageReader objReader = Scanned("fat32-fixed.vhd");
            SysFolder objRoot = Root();
            SysFile objReadme = Found("README.TXT");
            objReadme.Created = new DateTime(2001, 1, 1);
            objReadme.Modified = new DateTime(2002, 1, 1);
            objReadme.LastAccess = new DateTime(2003, 1, 1);

            var arrTypes = new[] { DateFilterType.Created, DateFilterType.Modified, DateFilterType.LastAccess };
            // Each filter type reads only its own date, so README.TXT is found only where the
            // range's year matches that type's date.
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    Assert.Equal(i == j ? new[] { "README.TXT" } : new string[0],
                        Searched(objReader, arrTypes[i], new DateTime(2001 + j, 1, 1), new DateTime(2001 + j, 12, 31), null, objRoot));

            // Both bounds are inclusive: a range of just the stamp matches, while ranges ending a
            // second before it or starting a second after it do not.
            Assert.Contains("MAIL.PST", Searched(objReader, DateFilterType.Modified, Stamp, Stamp, null, objRoot));
            Assert.Empty(Searched(objReader, DateFilterType.Modified, Stamp.AddSeconds(1), Stamp.AddDays(1), null, objRoot));
            Assert.Empty(Searched(objReader, DateFilterType.Modified, Stamp.AddDays(-1), Stamp.AddSeconds(-1), null, objRoot));
        }

        [Fact]
        public void SearchMatchesPartOfTheNameInAnyCaseUnderEachChosenFolder()
        {
            IStorageReader objReader = Scanned("fat32-fixed.vhd");
            SysFolder objRoot = Root();
            SysFolder objDocs = m_lstFolders.Single(f => f.Name == "DOCS");
            var objNowhere = new SysFolder { Name = "NOWHERE", FolderID = new FolderID { FolderNodeNumber = 99999999 } };

            // Without a date filter only the name counts, whatever the dates.
            Assert.Equal(new[] { "A long file name for the test.txt" },
                Searched(objReader, DateFilterType.None, DateTime.MinValue, DateTime.MinValue, "LONG FILE", objRoot));
            // Empty text matches every name, including the deleted file's.
            Assert.Equal(new[] { "?ONE.TXT", "A long file name for the test.txt", "BIG.BIN", "MAIL.PST", "README.TXT" },
                Sorted(Searched(objReader, DateFilterType.None, DateTime.MinValue, DateTime.MaxValue, "", objRoot)));
            // With one, the name must match too, and no name takes every file in the range.
            Assert.Equal(new[] { "NOTE.TXT" }, Searched(objReader, DateFilterType.Modified, Stamp, Stamp, "note", objRoot, objDocs));
            Assert.Empty(Searched(objReader, DateFilterType.Modified, Stamp.AddYears(1), DateTime.MaxValue, "note", objDocs));
            Assert.Equal(new[] { "NOTE.TXT" }, Searched(objReader, DateFilterType.Modified, Stamp, Stamp, null, objDocs));
            // A folder with nothing in it neither ends the search nor repeats a file.
            string[] arrFound = Searched(objReader, DateFilterType.None, Stamp, Stamp, ".", objNowhere, objRoot, objNowhere, objDocs);
            Assert.Equal(6, arrFound.Distinct().Count());
            Assert.Equal(6, arrFound.Length);
            Assert.Equal("NOTE.TXT", arrFound.Last());
        }

        #endregion
    }
}
