using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using TORTEZA.DiskReader;
using TORTEZA.SysDiskItems;
using TORTEZA.VMReader;
using TORTEZA.VMwareCommon;
using Xunit;

namespace TORTEZA.Tests
{
    /// <summary>
    /// NTFS disks in VMDK images (tests/data/make-ntfs-images.sh). VMReaderFactory's key
    /// check refuses any key it is not given, so the tests start behind it: DiskInfoParams filled
    /// as the factory fills it, then the reader type the descriptor names.
    /// </summary>
    public class VMReaderTests
    {
        /// <summary>
        /// Each array is the file set one image unpacks to; the last name is always the file that
        /// holds the disk data.
        /// </summary>
        static readonly string[] s_strSparse = { "ntfs-sparse.vmdk" };
        static readonly string[] s_strFlat = { "ntfs-flat.vmdk", "ntfs-flat-flat.vmdk" };
        static readonly string[] s_strTwoGb = { "ntfs-2gb.vmdk", "ntfs-2gb-f001.vmdk" };
        static readonly string[] s_strSlot2 = { "ntfs-slot2.vmdk" };
        const string BIG = "BIG.BIN";
        const string LONGNAME = "A long file name for the NTFS test.txt";

        /// <summary>
        /// Test data for the theories: the unpacked file set, then the createType its descriptor
        /// must name.
        /// </summary>
        public static IEnumerable<object[]> Kinds()
        {
            yield return new object[] { s_strSparse, "monolithicSparse" };
            yield return new object[] { s_strFlat, "monolithicFlat" };
            yield return new object[] { s_strTwoGb, "twoGbMaxExtentFlat" };
        }

        /// <summary>
        /// Collects what a reader raises. The dictionaries key on the long name, so a name raised
        /// twice keeps only its last item.
        /// </summary>
        class Events
        {
            internal List<Drive> m_Drives = new List<Drive>();
            internal Dictionary<string, Folder> m_Folders = new Dictionary<string, Folder>();
            internal Dictionary<string, SysFile> m_Files = new Dictionary<string, SysFile>();
            internal List<short> m_Percents = new List<short>();
            internal List<object> m_Completed = new List<object>();

            internal Events(IDiskReader p_objReader)
            {
                p_objReader.eDriveFound += d => m_Drives.Add(d);
                p_objReader.eFolderFound += f => m_Folders[f.FolderNameLong] = f;
                p_objReader.eFileFound += f => m_Files[f.FileNameLong] = f;
                p_objReader.eGetPercentage += p => m_Percents.Add(p);
                p_objReader.eDriveCompletion += c => m_Completed.Add(c.m_objDriveID);
            }

            /// <summary>
            /// Clears only drives, folders and files; percentages and completions keep piling up
            /// over the reader's whole life.
            /// </summary>
            internal void Clear() { m_Drives.Clear(); m_Folders.Clear(); m_Files.Clear(); }
        }

        /// <summary>
        /// Fills DiskInfoParams as VMReaderFactory.getVMDiskType does: one .vmdk is a sparse file
        /// with its header and embedded descriptor, several mean the smallest is the descriptor.
        /// </summary>
        static DiskInfoParams Fill(string p_strFolder)
        {
            DiskInfoParams objInfo = new DiskInfoParams(p_strFolder);
            FileInfo[] arrFiles = new DirectoryInfo(p_strFolder).GetFiles("*.vmdk");
            string strText;
            if (arrFiles.Length == 1)
            {
                using (BinaryReader objReader = new BinaryReader(arrFiles[0].OpenRead()))
                {
                    // Offset 20 of the sparse header is grainSize. Magic, version, flags and
                    // capacity come first, and the fields after it are read in header order.
                    objReader.BaseStream.Position = 20;
                    objInfo.m_SparseHeader.grainSize.Sectors = (uint)objReader.ReadUInt64();
                    long lDescOffset = objReader.ReadInt64(), lDescSize = objReader.ReadInt64();
                    // Skips numGTEsPerGT, which sits between the descriptor size and rgdOffset.
                    objReader.ReadUInt32();
                    objInfo.m_SparseHeader.rgdOffset.Sectors = (uint)objReader.ReadInt64();
                    objReader.BaseStream.Position = lDescOffset * 512;
                    strText = Encoding.ASCII.GetString(objReader.ReadBytes((int)lDescSize * 512));
                }
            }
            else
            {
                // With separate descriptor and data files, the text descriptor is the smallest
                // file.
                strText = File.ReadAllText(arrFiles.OrderBy(f => f.Length).First().FullName);
            }
            bool bExtents = false;
            // createType is taken as the text after "=" with quotes removed. Extent lines are
            // those after "# Extent description" and before "# The Disk Data Base"; neither header
            // line is kept.
            foreach (string strLine in strText.Split('\n'))
            {
                if (strLine.StartsWith("createType"))
                    objInfo.createType = strLine.Split('=')[1].Replace("\"", "").Trim();
                if (strLine.StartsWith("# Extent description"))
                    bExtents = true;
                else if (strLine.StartsWith("# The Disk Data Base"))
                    break;
                else if (bExtents)
                    objInfo.m_arrExtentInfo.Add(strLine);
            }
            return objInfo;
        }

        static VMReaderManager Open(string[] p_strNames, out DiskInfoParams p_objInfo)
        {
            p_objInfo = Fill(TestImages.Unpack(p_strNames));
            switch (p_objInfo.createType)
            {
                case "monolithicSparse": return new MonolithicSparse(p_objInfo);
                case "monolithicFlat": return new MonolithicFlat(p_objInfo);
                // twoGbMaxExtentFlat and any unknown type both land here.
                default: return new TwoGBMaxExtentFlat(p_objInfo);
            }
        }

        static VMReaderManager Scan(string[] p_strNames, RecoveryMode p_Mode, out Events p_objEvents)
        {
            DiskInfoParams objInfo;
            VMReaderManager objReader = Open(p_strNames, out objInfo);
            p_objEvents = new Events(objReader);
            Assert.True(objReader.ScanDisk(new ScanParams { m_RecoveryMode = p_Mode }));
            return objReader;
        }

        static byte[] ReadAll(SysFile p_objFile, int p_iChunk)
        {
            MemoryStream objOut = new MemoryStream();
            for (long lOff = 0; lOff < p_objFile.Size; lOff += p_iChunk)
            {
                byte[] arrChunk = p_objFile.Read(lOff, p_iChunk);
                objOut.Write(arrChunk, 0, arrChunk.Length);
            }
            return objOut.ToArray();
        }

        static byte[] Big(int p_iFrom, int p_iCount)
        {
            // Byte i is (i*7+3)%251; for example, i=0 gives 3 and i=36 gives 4. Since 512 % 251 !=
            // 0, bytes read from a wrong sector or grain won't match.
            return Enumerable.Range(p_iFrom, p_iCount).Select(i => (byte)((i * 7 + 3) % 251)).ToArray();
        }

        static SearchParams Search(string p_strText, DateFilterType p_Filter, DateTime p_From, DateTime p_To, params Folder[] p_arrUnder)
        {
            return new SearchParams
            {
                m_SearchText = p_strText, m_dateFilterType = p_Filter, m_dateTimeFrom = p_From, m_dateTimeTo = p_To,
                m_arrSelFolderIds = new ArrayList(p_arrUnder.Select(f => f.m_objFolderID).ToList())
            };
        }

        [Fact]
        public void Factory_RefusesAKeyItIsNotGiven()
        {
            string strFolder = TestImages.Unpack(s_strFlat);
            VMReaderFactory objFactory = new VMReaderFactory();
            // Both a wrong key and a null key give null rather than a reader.
            Assert.Null(objFactory.CreateInstance(new InstanceParams(Path.GetTempPath(), strFolder, DiskType.VMDK, "not-the-key")));
            Assert.Null(objFactory.CreateInstance(new InstanceParams(Path.GetTempPath(), strFolder, DiskType.VMDK, null)));
        }

        [Fact]
        public void Factory_ReadsASingleDiskFileAndClosesIt()
        {
            string strFolder = TestImages.Unpack(s_strSparse);
            // getVMDiskType is private and takes two arguments; the second goes in as null.
            object[] arrArgs = { new DiskInfoParams(strFolder), null };
            MethodInfo objGetType = typeof(VMReaderFactory).GetMethod("getVMDiskType", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True((bool)objGetType.Invoke(new VMReaderFactory(), arrArgs));
            Assert.Equal("monolithicSparse", ((DiskInfoParams)arrArgs[0]).createType);
            // Opening with FileShare.None fails while any handle is still open. This is how the
            // test checks that getVMDiskType closed the file.
            new FileStream(Path.Combine(strFolder, s_strSparse[0]), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Theory]
        [MemberData(nameof(Kinds))]
        public void ScanBrowseSearchReadSaveAndRestore(string[] p_strNames, string p_strType)
        {
            DiskInfoParams objInfo;
            VMReaderManager objReader = Open(p_strNames, out objInfo);
            Assert.Equal(p_strType, objInfo.createType);
            Events objEvents = new Events(objReader);
            Assert.True(objReader.ScanDisk(new ScanParams { m_RecoveryMode = RecoveryMode.Normal }));

            Drive objDrive = Assert.Single(objEvents.m_Drives);
            Assert.Equal(PartType.NTFS, objDrive.FileSystem);
            // The completion event must carry the very DriveID object the drive was raised with.
            Assert.Same(objDrive.driveID, Assert.Single(objEvents.m_Completed));
            Assert.Equal(100, objEvents.m_Percents.Last());
            // Progress must never go backwards, and it must end at 100.
            Assert.Equal(objEvents.m_Percents.OrderBy(p => p), objEvents.m_Percents);
            Assert.Equal(new[] { LONGNAME, BIG, "DEEP.TXT", "NOTE.TXT", "README.TXT", "SPLIT.TXT" },
                objEvents.m_Files.Keys.OrderBy(k => k, StringComparer.Ordinal));
            SysFile objDeep = objEvents.m_Files["DEEP.TXT"];
            Assert.Equal(Path.Combine("Partition 0:" + Path.DirectorySeparatorChar + "Docs", "Sub", "DEEP.TXT"), objDeep.FullPath);
            Folder objDocs = objEvents.m_Folders["Docs"], objSub = objEvents.m_Folders["Sub"];

            // Content: resident, and non-resident in two runs read in 64 KiB chunks.
            Assert.Equal("Hello from the NTFS test disk.\n", Encoding.ASCII.GetString(ReadAll(objEvents.m_Files["README.TXT"], 65536)));
            // BIG.BIN holds 300000 bytes in two runs, so some 64 KiB chunks cross the run
            // boundary.
            Assert.Equal(Big(0, 300000), ReadAll(objEvents.m_Files[BIG], 65536));

            // Clearing before each call makes the collections hold only that call's events.
            objEvents.Clear();
            Assert.Equal(1u, objReader.GetAllDrives());
            Assert.Equal(3u, objReader.GetAllFolders((DriveID)objDrive.driveID));
            Assert.Equal(new[] { ".", "Docs", "Sub" }, objEvents.m_Folders.Keys.OrderBy(k => k, StringComparer.Ordinal));
            objEvents.Clear();
            // Without GetParams only files are raised. With GetParams the subfolder Sub is raised
            // as well, and the count becomes 2.
            Assert.Equal(1u, objReader.GetFolderItems(objDocs.m_objFolderID));
            Assert.Equal(new[] { "NOTE.TXT" }, objEvents.m_Files.Keys);
            Assert.Equal(2u, objReader.GetFolderItems(objDocs.m_objFolderID, new GetParams()));
            Assert.Equal(new[] { "Sub" }, objEvents.m_Folders.Keys);

            Assert.Equal(objDeep.FullPath, objReader.GetFile(objDeep.m_objFileID).FullPath);
            Assert.Equal("Sub", objReader.GetFolder(objSub.m_objFolderID).FolderNameLong);

            objEvents.Clear();
            // Lower-case "txt" matches both DEEP.TXT and NOTE.TXT, and DEEP.TXT sits one level
            // below Docs, in Sub.
            Assert.Equal(2u, objReader.SearchItems(Search("txt", DateFilterType.None, DateTime.MinValue, DateTime.MinValue, objDocs)));
            Assert.Equal(new[] { "DEEP.TXT", "NOTE.TXT" }, objEvents.m_Files.Keys.OrderBy(k => k));
            objEvents.Clear();
            Assert.Equal(1u, objReader.SearchItems(Search(null, DateFilterType.Modified, new DateTime(2020, 5, 16), new DateTime(2020, 5, 19), objDocs)));
            Assert.Equal(new[] { "DEEP.TXT" }, objEvents.m_Files.Keys);

            byte[] arrMBR;
            Assert.True(objReader.GetMBR(out arrMBR));
            // Byte 450 is the type byte of the first partition entry (446 + 4). Bytes 510 and 511
            // are the 0x55AA boot signature.
            Assert.Equal(new byte[] { 0x07, 0x55, 0xAA }, new[] { arrMBR[450], arrMBR[510], arrMBR[511] });
            // One extent per image, and its file is the last one unpacked: the sparse file itself,
            // the -flat file, or the -f001 file.
            Assert.Equal(p_strNames.Last(), ((VMExtent)Assert.Single(objReader.GetVMExtents().Cast<object>())).FileName);

            string strSaved = Path.Combine(objInfo.m_VMFolderPath, "scan.dat");
            Assert.True(objReader.Serialize(strSaved));
            IDiskReader objRestored = new VMReaderFactory().CreateInstance(new DeserializeParams(p_strType, objInfo.m_VMFolderPath, strSaved));
            Events objRestoredEvents = new Events(objRestored);
            Assert.Equal(1u, objRestored.GetAllDrives());
            Assert.Equal("Partition 0", Assert.Single(objRestoredEvents.m_Drives).DriveLetter);
            Assert.Equal(objReader.GetReaderGuid(), objRestored.GetReaderGuid());
        }

        [Fact]
        public void DeSerialize_RestoresAScanSavedTwice_RefusesATypeNoScanHolds()
        {
            DiskInfoParams objInfo;
            VMReaderManager objReader = Open(s_strFlat, out objInfo);
            Assert.True(objReader.ScanDisk(new ScanParams { m_RecoveryMode = RecoveryMode.Normal }));
            string strSaved = Path.Combine(objInfo.m_VMFolderPath, "scan.dat");
            Assert.True(objReader.Serialize(strSaved));
            // Saving twice to the same path must overwrite the file, not add to it, so the restore
            // below still works.
            Assert.True(objReader.Serialize(strSaved));
            VMReaderManager objRestored = new MonolithicFlat();
            Assert.True(objRestored.DeSerialize(new DeserializeParams("monolithicFlat", objInfo.m_VMFolderPath, strSaved)));
            Assert.Equal(objReader.GetReaderGuid(), objRestored.GetReaderGuid());

            // The same sequence, with the extent list holding a type no scan writes.
            using (FileStream objOut = File.Create(strSaved))
            {
                BinaryFormatter objFormatter = new BinaryFormatter();
                // Writes the parts in the order the comment above describes, but with a Version
                // where the extent list should hold extents. DeSerialize has to refuse it.
                foreach (object objPart in new object[] { false, 0, 0L, Guid.NewGuid(), new GrainTableEntry(), new ArrayList { new Version(1, 0) } })
                {
                    objFormatter.Serialize(objOut, objPart);
                }
            }
            Assert.False(new MonolithicFlat().DeSerialize(new DeserializeParams("monolithicFlat", objInfo.m_VMFolderPath, strSaved)));
        }

        [Fact]
        public void ScanDisk_TakesThePartitionInTheMBRsSecondSlot_UnwrittenGrainsReadAsZeros()
        {
            Events objEvents;
            Scan(s_strSlot2, RecoveryMode.Normal, out objEvents);
            Assert.Equal(PartType.NTFS, Assert.Single(objEvents.m_Drives).FileSystem);
            Assert.Equal(new[] { "NOTE.TXT", "ZERO.BIN" }, objEvents.m_Files.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal("In the second slot.\n", Encoding.ASCII.GetString(objEvents.m_Files["NOTE.TXT"].Read(0, 100)));
            // 262144 bytes are four 64 KiB grains that were never written, and all must read as
            // zeros.
            Assert.Equal(new byte[262144], ReadAll(objEvents.m_Files["ZERO.BIN"], 65536));
            // An unaligned read that crosses a grain boundary must also come back as zeros.
            Assert.Equal(new byte[65536], objEvents.m_Files["ZERO.BIN"].Read(1000, 65536));
        }

        [Fact]
        public void DictEnum_GoesOnPastAnEmptyDictionary()
        {
            // An empty dictionary in the middle must not end the walk, and the trailing null must
            // end it without an exception.
            Dictionary<int, int>[] arrDicts = { new Dictionary<int, int> { { 1, 1 } }, new Dictionary<int, int>(), new Dictionary<int, int> { { 3, 3 } }, null };
            PrinoVexDictEnum<int, int> objEnum = new PrinoVexDictEnum<int, int>(arrDicts);
            List<int> lstKeys = new List<int>();
            while (objEnum.MoveNext())
            {
                lstKeys.Add(objEnum.m_CurrentElement.Key);
            }
            Assert.Equal(new[] { 1, 3 }, lstKeys);
        }

        [Fact]
        public void ScanDisk_DeletedModeAlsoRaisesTheDeletedFileAndItsContent()
        {
            Events objNormal, objDeleted;
            Scan(s_strFlat, RecoveryMode.Normal, out objNormal);
            // Scan opens the image afresh each time, so the two modes don't share state.
            Scan(s_strFlat, RecoveryMode.Deleted, out objDeleted);
            Assert.DoesNotContain("GONE.TXT", objNormal.m_Files.Keys);
            Assert.All(objNormal.m_Files.Values, f => Assert.False(f.m_bIsDeleted));
            // Deleted mode gives exactly the normal set plus GONE.TXT.
            Assert.Equal(objNormal.m_Files.Keys.Concat(new[] { "GONE.TXT" }).OrderBy(k => k), objDeleted.m_Files.Keys.OrderBy(k => k));
            SysFile objGone = objDeleted.m_Files["GONE.TXT"];
            Assert.True(objGone.m_bIsDeleted);
            Assert.Equal(new string('g', 3000), Encoding.ASCII.GetString(objGone.Read(0, 3000)));
        }

        [Fact]
        public void SearchItems_MatchesNameAndDateUnderTheChosenFoldersOnly()
        {
            Events objEvents;
            VMReaderManager objReader = Scan(s_strFlat, RecoveryMode.Normal, out objEvents);
            Folder objRoot = objEvents.m_Folders["."], objDocs = objEvents.m_Folders["Docs"], objSub = objEvents.m_Folders["Sub"];
            DateTime dtMin = DateTime.MinValue;

            // The name is a substring in any case; every folder above a file counts as "under".
            Assert.Equal(5u, objReader.SearchItems(Search("TXT", DateFilterType.None, dtMin, dtMin, objRoot)));
            Assert.Equal(1u, objReader.SearchItems(Search("deep", DateFilterType.None, dtMin, dtMin, objDocs)));
            Assert.Equal(1u, objReader.SearchItems(Search("txt", DateFilterType.None, dtMin, dtMin, objSub)));
            Assert.Equal(0u, objReader.SearchItems(Search("note", DateFilterType.None, dtMin, dtMin, objSub)));
            // No folder chosen: nothing is searched.
            Assert.Equal(0u, objReader.SearchItems(Search("txt", DateFilterType.None, dtMin, dtMin)));

            // A date filter with text needs both; the date alone picks by the chosen date.
            Assert.Equal(0u, objReader.SearchItems(Search("note", DateFilterType.Modified, new DateTime(2020, 5, 16), new DateTime(2020, 5, 19), objDocs)));
            objEvents.Clear();
            Assert.Equal(1u, objReader.SearchItems(Search("note", DateFilterType.Modified, new DateTime(2019, 1, 1), new DateTime(2019, 1, 4), objDocs)));
            Assert.Equal(new[] { "NOTE.TXT" }, objEvents.m_Files.Keys);
            // With no text, only the date range decides, and five files fall in it.
            Assert.Equal(5u, objReader.SearchItems(Search(null, DateFilterType.Modified, new DateTime(2020, 5, 16), new DateTime(2020, 5, 19), objRoot)));
        }

        [Fact]
        public void SearchFilter_GivesEachFilterTypeItsOwnBit()
        {
            uint[] arrMasks = Enum.GetValues(typeof(FilterType)).Cast<FilterType>()
                .Select(t => { Filter objFilter = new Filter(); objFilter.AddFilter(t); return objFilter.m_filterTypes; }).ToArray();
            // Values in enum order must map to 1, 2, 4, 8, 16: one bit each, with no overlap.
            Assert.Equal(new uint[] { 1, 2, 4, 8, 16 }, arrMasks);
        }

        [Theory]
        [MemberData(nameof(Kinds))]
        public void VMFileRead_FollowsTheDataRunsAndStopsAtTheFileEnd(string[] p_strNames, string p_strType)
        {
            Events objEvents;
            Scan(p_strNames, RecoveryMode.Normal, out objEvents);
            VMFile objBig = (VMFile)objEvents.m_Files[BIG];
            Assert.False(objBig.IsResident);
            Assert.Equal(2, objBig.m_arrStartOffsets.Count);
            long lFirstRun = (long)objBig.m_arrAllocClusters[0];
            // A gap between the two runs means reading straight on from the first run would give
            // wrong bytes.
            Assert.True((long)objBig.m_arrStartOffsets[1] > (long)objBig.m_arrStartOffsets[0] + lFirstRun);

            // 200 bytes across the end of the first run: 100 from that run and 100 from the
            // second.
            Assert.Equal(Big((int)lFirstRun - 100, 200), objBig.Read(lFirstRun - 100, 200));
            // A read past the end is cut to the 1000 bytes left.
            Assert.Equal(Big(299000, 1000), objBig.Read(299000, 65536));
            // Reading at exactly Size gives null, not an empty array.
            Assert.Null(objBig.Read(300000, 10));
            Assert.True(((VMFile)objEvents.m_Files["README.TXT"]).IsResident);
            // Resident data is read at an offset, too: bytes 6 to 9 of "Hello from ..." are
            // "from".
            Assert.Equal("from", Encoding.ASCII.GetString(objEvents.m_Files["README.TXT"].Read(6, 4)));
        }

        [Fact]
        public void StopProcess_EndsScanAndListing_ResetListsAgain()
        {
            DiskInfoParams objInfo;
            VMReaderManager objStopped = Open(s_strFlat, out objInfo);
            Events objStoppedEvents = new Events(objStopped);
            // Stops on the first folder raised. The scan must end right after the root ".", before
            // any file.
            objStopped.eFolderFound += f => objStopped.StopProcess();
            objStopped.ScanDisk(new ScanParams { m_RecoveryMode = RecoveryMode.Normal });
            Assert.Equal(new[] { "." }, objStoppedEvents.m_Folders.Keys);
            Assert.Empty(objStoppedEvents.m_Files);

            Events objEvents;
            VMReaderManager objReader = Scan(s_strFlat, RecoveryMode.Normal, out objEvents);
            DriveID objDriveID = (DriveID)objEvents.m_Drives[0].driveID;
            // After StopProcess, listings return 0 until Reset.
            Assert.True(objReader.StopProcess());
            Assert.Equal(0u, objReader.GetAllFolders(objDriveID));
            Assert.Equal(0u, objReader.GetFolderItems(objEvents.m_Folders["Docs"].m_objFolderID));
            objReader.Reset();
            Assert.Equal(3u, objReader.GetAllFolders(objDriveID));
            Assert.Equal(1u, objReader.GetFolderItems(objEvents.m_Folders["Docs"].m_objFolderID));
        }
    }
}
