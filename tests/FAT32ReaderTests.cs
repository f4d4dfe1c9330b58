using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TORTEZA.FAT32Reader;
using TORTEZA.FileSystemItems;
using TORTEZA.FileSystemReader;
using Xunit;

namespace TORTEZA.Tests
{
    /// <summary>
    /// The FAT32 disks of tests/data/make-fat32-images.sh (fat32.img: raw, partition at sector 2048;
    /// fat32-1k.img: a bare volume of 1024-byte sectors), unpacked once.
    /// </summary>
    public sealed class FAT32Disk : IDisposable
    {
        /// <summary>
        /// Sector 2048 of 512-byte sectors: 2048 * 512 = 1,048,576 bytes into the image.
        /// </summary>
        internal const long PartitionOffset = 2048L * 512;
        /// <summary>
        /// Unpacked once for the class. Dispose deletes the folder, together with the scan files
        /// the tests save into it.
        /// </summary>
        internal readonly string Folder = TestImages.Unpack("fat32.img", "fat32-1k.img");
        internal string ImagePath { get { return Path.Combine(Folder, "fat32.img"); } }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    public class FAT32ReaderTests : IClassFixture<FAT32Disk>, IDisposable
    {
        /// <summary>
        /// Every entry on the test disks carries this time.
        /// </summary>
        static readonly DateTime Stamp = new DateTime(2020, 5, 17, 10, 20, 30);
        FileStream m_objImage;
        /// <summary>
        /// UseOneKDisk sets this to 0 for the bare volume.
        /// </summary>
        long m_lngPartition = FAT32Disk.PartitionOffset;
        readonly string m_strFolder;
        readonly List<SysFile> m_lstFiles = new List<SysFile>();
        readonly List<SysFolder> m_lstFolders = new List<SysFolder>();

        /// <summary>
        /// xUnit calls this for each test, so each test has its own image stream and empty lists.
        /// </summary>
        public FAT32ReaderTests(FAT32Disk p_objDisk)
        {
            m_strFolder = p_objDisk.Folder;
            m_objImage = File.OpenRead(p_objDisk.ImagePath);
        }

        public void Dispose()
        {
            m_objImage.Dispose();
        }

        /// <summary>Reads fat32-1k.img from here on: a bare volume of 1024-byte sectors.</summary>
        void UseOneKDisk()
        {
            // The previous image stream is closed before it is replaced.
            m_objImage.Dispose();
            m_objImage = File.OpenRead(Path.Combine(m_strFolder, "fat32-1k.img"));
            m_lngPartition = 0;
        }

        /// <summary>The caller's eGetBufferEvent: reads the image at a disk offset.</summary>
        int GetBuffer(out byte[] p_btBuffer, long p_lngOffset, long p_lngSize)
        {
            p_btBuffer = new byte[p_lngSize];
            m_objImage.Position = p_lngOffset;
            int intRead = 0, intCount;
            // FileStream.Read may return fewer bytes than asked, so the loop reads until the
            // request is met or the image ends. A short result leaves zeros at the tail.
            while (intRead < p_lngSize && (intCount = m_objImage.Read(p_btBuffer, intRead, (int)(p_lngSize - intRead))) > 0)
            {
                intRead += intCount;
            }
            return intRead;
        }

        byte[] BootSector()
        {
            byte[] btBoot;
            // Always 512 bytes, on the 1024-byte-sector volume too.
            GetBuffer(out btBoot, m_lngPartition, 512);
            return btBoot;
        }

        IFileSystemReader NewReader(bool p_blEvents)
        {
            // "P1" becomes the first segment of every FilePath and FolderPath checked below.
            IFileSystemReader objReader = new FAT32ReaderFactory().CreateInstance(new FileSystemReaderParams
            {
                BootSectorBlock = BootSector(),
                PartitionStartOffset = m_lngPartition,
                PartitionName = "P1",
                ReaderID = "R1"
            });
            objReader.eGetBufferEvent += GetBuffer;
            if (p_blEvents)
            {
                objReader.eFileFoundEvent += f => m_lstFiles.Add(f);
                objReader.eFolderFoundEvent += f => m_lstFolders.Add(f);
            }
            return objReader;
        }

        IFileSystemReader Scanned(SCAN_FILTER p_objFilter)
        {
            IFileSystemReader objReader = NewReader(true);
            Assert.True(objReader.NormalScan(new FSReaderScanParams { ScanFilter = p_objFilter }));
            return objReader;
        }

        SysFile Found(string p_strName)
        {
            // Single throws when no found file, or more than one, has this name.
            return m_lstFiles.Single(f => f.Name == p_strName);
        }

        static string[] Names(IEnumerable<object> p_objItems)
        {
            // Ordinal order puts upper-case letters before lower-case. Anything that is not a
            // SysFile is cast to SysFolder.
            return p_objItems.Select(o => o is SysFile ? ((SysFile)o).Name : ((SysFolder)o).Name).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        static byte BigByte(long i)
        {
            // This is the content of BIG.BIN: byte i is (7i + 3) mod 251. For example, byte 0 is 3
            // and byte 36 is 255 mod 251 = 4. Since 251 is prime, the pattern never lines up with
            // a cluster, so a misplaced cluster shows up as wrong bytes.
            return (byte)((i * 7 + 3) % 251);
        }

        /// <summary>
        /// These are listed in the ordinal order that Names returns.
        /// </summary>
        static readonly string[] RootFiles = { "A long file name for the test.txt", "BIG.BIN", "MAIL.PST", "README.TXT" };

        #region Scan, browse, read, save, restore and stop

        [Fact]
        public void ScanBrowseReadSaveRestoreAndStop()
        {
            IFileSystemReader objReader = Scanned(new SCAN_FILTER { ALL = true });

            // The "." entry can be reported as a folder, so it is left out.
            Assert.Equal(new[] { "DOCS", "SUB" }, m_lstFolders.Where(f => f.Name != ".").Select(f => f.Name).OrderBy(s => s));
            Assert.Equal(RootFiles.Concat(new[] { "DEEP.TXT", "NOTE.TXT" }).OrderBy(s => s), m_lstFiles.Where(f => !f.Deleted).Select(f => f.Name).OrderBy(s => s));
            // The only deleted entry is the file whose name ends in ONE.TXT.
            Assert.Single(m_lstFiles, f => f.Deleted);

            FolderID objRoot = Found("README.TXT").FileID.ParentFolderID;
            // The deleted file is listed in the root too; it is left out by the end of its name.
            Assert.Equal(RootFiles.Concat(new[] { "DOCS" }).OrderBy(s => s, StringComparer.Ordinal), Names(objReader.GetFolderObjects(objRoot)).Where(n => !n.EndsWith("ONE.TXT")));
            Assert.Equal(new[] { "NOTE.TXT", "SUB" }, Names(objReader.GetFolderObjects(m_lstFolders.Single(f => f.Name == "DOCS").FolderID)));
            // ReadFileNodes answers in the order of the ids it is given.
            Assert.Equal(m_lstFiles.Select(f => f.Name), objReader.ReadFileNodes(m_lstFiles.Select(f => f.FileID).ToArray()).Select(f => f.Name));
            Assert.Equal(RootFiles, Names(objReader.GetRootDirectoryFiles()).Where(n => !n.EndsWith("ONE.TXT")));

            string[] strScanned = m_lstFiles.Select(f => f.Name).OrderBy(s => s).ToArray();
            m_lstFiles.Clear();
            // GetAllFiles reports again through eFileFoundEvent, which is why the list was
            // cleared.
            objReader.GetAllFiles();
            Assert.Equal(strScanned, m_lstFiles.Select(f => f.Name).OrderBy(s => s));

            byte[] btData;
            Assert.Equal(1500000, objReader.Read(Found("BIG.BIN").FileID, out btData, 0, 1500000));
            Assert.Equal(Enumerable.Range(0, 1500000).Select(i => BigByte(i)), btData);

            PartitionInfo objInfo = ((FAT32Reader.FAT32Reader)objReader).GetPartitionInfo(BootSector(), FAT32Disk.PartitionOffset);
            Assert.Equal(FileSystemType.FAT32, objInfo.FileSystemType);
            // Sectors 2048 up to 81920 are 79,872 sectors of 512 bytes, which is 40,894,464 bytes.
            Assert.Equal((81920L - 2048) * 512, objInfo.TotalSpace);
            Assert.Equal(FAT32Disk.PartitionOffset, objInfo.Offset);

            string strSaved = Path.Combine(m_strFolder, "scan.bin");
            Assert.True(objReader.Serialize(strSaved));
            // The restored reader has no buffer handler, so what it answers here comes from the
            // saved file.
            IFileSystemReader objRestored = new FAT32ReaderFactory().CreateInstance(new FileSystemReaderParams { BootSectorBlock = BootSector() });
            Assert.True(objRestored.DeSerialize(strSaved));
            Assert.Equal(Names(objReader.GetFolderObjects(objRoot)), Names(objRestored.GetFolderObjects(objRoot)));

            m_lstFiles.Clear();
            IFileSystemReader objStopped = NewReader(true);
            // StopScan inside the first file event ends the scan after one file, and NormalScan
            // still returns true.
            objStopped.eFileFoundEvent += f => objStopped.StopScan();
            Assert.True(objStopped.NormalScan(new FSReaderScanParams { ScanFilter = new SCAN_FILTER { ALL = true } }));
            Assert.Single(m_lstFiles);
        }

        #endregion

        #region Directory entries: long names, paths, dates, deleted entries

        [Fact]
        public void LongNameEntriesGiveTheLongNameAndShortEntriesNameDotExtension()
        {
            Scanned(new SCAN_FILTER { ALL = true });
            Assert.Equal(25, Found("A long file name for the test.txt").ActualSize);
            // The long name is reported, never the short alias with "~".
            Assert.DoesNotContain(m_lstFiles, f => f.Name.Contains("~"));
            Assert.Equal(32, Found("README.TXT").ActualSize);
            Assert.Equal(1500000, Found("BIG.BIN").ActualSize);
        }

        [Fact]
        public void PathsAndParentNamesFollowTheFolderTreeTwoLevelsDeep()
        {
            Scanned(new SCAN_FILTER { ALL = true });
            char c = Path.DirectorySeparatorChar;
            Assert.Equal(new[] { "P1" + c + "DOCS" + c + "SUB" + c + "DEEP.TXT" }, Found("DEEP.TXT").FilePath);
            Assert.Equal(new[] { "SUB" }, Found("DEEP.TXT").ParentFolderNames);
            Assert.Equal(new[] { "DOCS" }, Found("NOTE.TXT").ParentFolderNames);
            Assert.Equal(new[] { "P1" + c + "README.TXT" }, Found("README.TXT").FilePath);
            Assert.Equal("P1" + c + "DOCS" + c + "SUB", m_lstFolders.Single(f => f.Name == "SUB").FolderPath);
            SysFolder objDocs = m_lstFolders.Single(f => f.Name == "DOCS");
            Assert.Equal(objDocs.FolderID.FolderNodeNumber, m_lstFolders.Single(f => f.Name == "SUB").ParentFolderID);
            Assert.Equal(objDocs.FolderID.FolderNodeNumber, Found("NOTE.TXT").FileID.ParentFolderID.FolderNodeNumber);
            // DOCS sits in the root, so its parent is the folder that holds README.TXT.
            Assert.Equal(objDocs.ParentFolderID, Found("README.TXT").FileID.ParentFolderID.FolderNodeNumber);
        }

        [Fact]
        public void DatesComeFromTheEntryAndLastAccessIsADateOnly()
        {
            Scanned(new SCAN_FILTER { ALL = true });
            foreach (SysFile objFile in m_lstFiles)
            {
                Assert.Equal(Stamp, objFile.Modified);
                // FAT keeps only a date for last access, so the time is midnight.
                Assert.Equal(Stamp.Date, objFile.LastAccess);
            }
        }

        [Fact]
        public void DeletedEntryIsReportedMarkedWithItsSizeAndContent()
        {
            IFileSystemReader objReader = Scanned(new SCAN_FILTER { ALL = true });
            SysFile objGone = m_lstFiles.Single(f => f.Deleted);
            Assert.EndsWith("ONE.TXT", objGone.Name);
            Assert.Equal(3000, objGone.ActualSize);
            byte[] btData;
            Assert.Equal(100, objReader.Read(objGone.FileID, out btData, 0, 100));
            // The deleted file's clusters hold 'g' bytes; the first 100 of its 3000 are read back.
            Assert.All(btData, b => Assert.Equal((byte)'g', b));
        }

        [Fact]
        public void DirectoriesPastTheirFirstClusterKeepEveryEntryAndItsLongNameUnderTheirFolder()
        {
            UseOneKDisk();
            IFileSystemReader objReader = Scanned(new SCAN_FILTER { ALL = true });
            // On the 1k disk the root runs past its first cluster and holds README.TXT plus 8
            // long-named files.
            Assert.Equal(new[] { "README.TXT" }.Concat(Enumerable.Range(1, 8).Select(i => "Root file with a long name " + i)),
                Names(objReader.GetRootDirectoryFiles()));
            // The "00" padding makes 01 to 24 sort in ordinal order.
            Assert.Equal(Enumerable.Range(1, 24).Select(i => "Many long named file " + i.ToString("00") + ".txt"),
                Names(objReader.GetFolderObjects(m_lstFolders.Single(f => f.Name == "MANY").FolderID)));
        }

        [Fact]
        public void ChainEndingInAnotherEndMarkIsOneRun()
        {
            UseOneKDisk();
            Scanned(new SCAN_FILTER { ALL = true });
            // The chain ends in a different end-of-chain value, and the file must still be one run
            // of 32 bytes.
            Assert.Single(Found("README.TXT").Offsets);
            Assert.Equal(new[] { 32L }, Found("README.TXT").Sizes);
        }

        #endregion

        #region The scan filter

        [Fact]
        public void PstFilterKeepsOnlyPstFilesButAllFolders()
        {
            IFileSystemReader objReader = Scanned(new SCAN_FILTER { PST = true });
            Assert.Equal(new[] { "MAIL.PST" }, m_lstFiles.Select(f => f.Name));
            Assert.Contains(m_lstFolders, f => f.Name == "SUB");
            // The PST filter drops other files but keeps folders such as DOCS in the listing.
            Assert.Equal(new[] { "DOCS", "MAIL.PST" }, Names(objReader.GetFolderObjects(Found("MAIL.PST").FileID.ParentFolderID)));

            m_lstFiles.Clear();
            objReader.GetAllFiles();
            Assert.Equal(new[] { "MAIL.PST" }, m_lstFiles.Select(f => f.Name));
        }

        [Fact]
        public void AllFilesAgainUnderAllHoldNamesWithoutExtension()
        {
            UseOneKDisk();
            IFileSystemReader objReader = Scanned(new SCAN_FILTER { ALL = true });
            string[] strScanned = Names(m_lstFiles);
            m_lstFiles.Clear();
            objReader.GetAllFiles();
            Assert.Equal(strScanned, Names(m_lstFiles));
        }

        [Fact]
        public void EmptyFilterReportsNoFiles()
        {
            IFileSystemReader objReader = Scanned(new SCAN_FILTER());
            Assert.Empty(m_lstFiles);
            // With no file type chosen, the root gives null, not an empty list.
            Assert.Null(objReader.GetRootDirectoryFiles());
        }

        #endregion

        #region Reads across clusters

        [Theory]
        [InlineData(100, 5000)]    // starts inside the first cluster, runs over ten
        [InlineData(600, 2000)]    // starts past the first cluster, follows the chain
        [InlineData(511, 2)]       // a small read over the gap between its runs (clusters 4 and 15)
        [InlineData(1499000, 1000)] // the tail of the file, in its last clusters
        public void ReadAtAnOffsetGivesTheFileBytesThere(long p_lngOffset, int p_intSize)
        {
            IFileSystemReader objReader = Scanned(new SCAN_FILTER { ALL = true });
            byte[] btData;
            // The whole requested count must come back at each offset.
            Assert.Equal(p_intSize, objReader.Read(Found("BIG.BIN").FileID, out btData, p_lngOffset, p_intSize));
            Assert.Equal(Enumerable.Range(0, p_intSize).Select(i => BigByte(p_lngOffset + i)), btData);
        }

        [Fact]
        public void ReadPastTheChainEndStopsWhereTheDiskGivesNoMore()
        {
            IFileSystemReader objReader = Scanned(new SCAN_FILTER { ALL = true });
            int intCalls = 0;
            objReader.eGetBufferEvent -= GetBuffer;
            // A read that never ends is cut off here; Read catches the throw.
            objReader.eGetBufferEvent += (out byte[] b, long o, long s) => { if (++intCalls > 1000) throw new InvalidOperationException(); return GetBuffer(out b, o, s); };
            byte[] btData;
            // Only 512 of the 2000 requested bytes come back.
            Assert.Equal(512, objReader.Read(Found("README.TXT").FileID, out btData, 0, 2000));
            Assert.InRange(intCalls, 1, 1000);
        }

        [Fact]
        public void VolumeWithLargerSectorsIsScannedAndRead()
        {
            UseOneKDisk();
            IFileSystemReader objReader = Scanned(new SCAN_FILTER { ALL = true });
            byte[] btData;
            Assert.Equal(32, objReader.Read(Found("README.TXT").FileID, out btData, 0, 32));
            Assert.Equal("Hello from the FAT32 test disk.\n", System.Text.Encoding.ASCII.GetString(btData));
        }

        [Fact]
        public void FileNodesAreLookedUpByIdAndUnknownIdsGiveNull()
        {
            IFileSystemReader objReader = Scanned(new SCAN_FILTER { ALL = true });
            // No scanned file has node number 1, so its slot is null; the other slot keeps its
            // position.
            SysFile[] objFound = objReader.ReadFileNodes(new[] { Found("DEEP.TXT").FileID, new FileID { FileNodeNumber = 1 } });
            Assert.Equal("DEEP.TXT", objFound[0].Name);
            Assert.Null(objFound[1]);
            byte[] btData;
            objReader.Read(objFound[0].FileID, out btData, 0, (int)objFound[0].ActualSize);
            Assert.Equal("Deep in DOCS/SUB.\n", System.Text.Encoding.ASCII.GetString(btData));
        }

        #endregion

        #region A saved scan

        [Fact]
        public void RestoredScanAnswersListsLookupsAndReads()
        {
            Scanned(new SCAN_FILTER { ALL = true }).Serialize(Path.Combine(m_strFolder, "saved.scan"));
            // Built from empty params; reads go through the GetBuffer handler added next.
            IFileSystemReader objRestored = new FAT32ReaderFactory().CreateInstance(new FileSystemReaderParams());
            objRestored.eGetBufferEvent += GetBuffer;
            Assert.True(objRestored.DeSerialize(Path.Combine(m_strFolder, "saved.scan")));

            Assert.Equal(new[] { "DEEP.TXT" }, Names(objRestored.GetFolderObjects(m_lstFolders.Single(f => f.Name == "SUB").FolderID)));
            SysFile objBig = objRestored.ReadFileNodes(new[] { Found("BIG.BIN").FileID })[0];
            byte[] btData;
            Assert.Equal(1000, objRestored.Read(objBig.FileID, out btData, 700000, 1000));
            Assert.Equal(Enumerable.Range(700000, 1000).Select(i => BigByte(i)), btData);
        }

        [Fact]
        public void DeSerializeRefusesOtherTypesAndMissingFiles()
        {
            string strOther = Path.Combine(m_strFolder, "other.scan");
            using (FileStream objOut = System.IO.File.Create(strOther))
            {
                // A serialized Uri is of another type, so DeSerialize must answer false.
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(objOut, new Uri("http://example.org/"));
            }
            IFileSystemReader objReader = Scanned(new SCAN_FILTER { ALL = true });
            Assert.False(objReader.DeSerialize(strOther));
            Assert.False(objReader.DeSerialize(Path.Combine(m_strFolder, "none.scan")));
            // A failed DeSerialize keeps the scanned state.
            Assert.NotNull(objReader.GetRootDirectoryFiles());
        }

        #endregion
    }
}
