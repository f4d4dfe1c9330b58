using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;
using ICSWriter;
using SysFramework.Tools.SysButton;
using SysFramework.Tools.SysMVPCommon;
using TORTEZA.SysDiskItems;
using Xunit;
using Msg = TORTEZA.SysMessagingItems;

namespace TORTEZA.Tests
{
    /// <summary>
    /// The ICS writer error, the messaging records, the navigation tag, SysButton
    /// and the disk item identifiers.
    /// </summary>
    public class SmallPartsTests
    {
        #region ICSWriterException

        /// <summary>
        /// Trace can call a listener from any thread, and the lock keeps each append whole.
        /// </summary>
        sealed class RecordingListener : TraceListener
        {
            internal readonly StringBuilder m_objText = new StringBuilder();
            public override void Write(string p_strText) { lock (m_objText) m_objText.Append(p_strText); }
            public override void WriteLine(string p_strText) { lock (m_objText) m_objText.AppendLine(p_strText); }
        }

        [Fact]
        public void IcsWriterException_CarriesKnownCodeOrFreeText_AndTracesItsUse()
        {
            RecordingListener objListener = new RecordingListener();
            // Trace.Listeners is shared by the whole process, so the finally removes the listener.
            // Left in, it would record the traces of later tests.
            System.Diagnostics.Trace.Listeners.Add(objListener);
            try
            {
                ICSWriterException objPath = new ICSWriterException(ICSErrorCode.PathNull);
                ICSWriterException objNull = new ICSWriterException(ICSErrorCode.ObjectNull);
                ICSWriterException objSave = new ICSWriterException(ICSErrorCode.FileNotSaved);
                ICSWriterException objText = new ICSWriterException("disk full");

                Assert.Equal((int)ICSErrorCode.PathNull, objPath.ErrorCode);
                Assert.Equal("Path is Null", objPath.WriterMessage);
                Assert.Equal((int)ICSErrorCode.ObjectNull, objNull.ErrorCode);
                Assert.Equal("Object is Null", objNull.WriterMessage);
                Assert.Equal((int)ICSErrorCode.FileNotSaved, objSave.ErrorCode);
                Assert.Equal("File Not Saved", objSave.WriterMessage);
                Assert.Equal(0, objText.ErrorCode);
                Assert.Equal("disk full", objText.WriterMessage);
                // Every known code maps to a nonzero number, which leaves 0 for free text and
                // unknown codes.
                Assert.NotEqual(0, objPath.ErrorCode * objNull.ErrorCode * objSave.ErrorCode);

                // A code outside the enum falls to the default branch: no message, code 0.
                ICSWriterException objOther = new ICSWriterException((ICSErrorCode)99);
                Assert.Equal(0, objOther.ErrorCode);
                Assert.Null(objOther.WriterMessage);

                // ".ctor" is the constructor's own name, so it is joined to the type name by two
                // dots.
                Assert.Contains("ICSWriter.ICSWriterException..ctor", objListener.m_objText.ToString());
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(objListener);
            }
        }

        #endregion

        #region Messaging records

        [Fact]
        public void MessagingFolder_AndDistListEntry_AreCopiedWholeByBinaryFormatter()
        {
            Msg.FolderID objID = new Msg.FolderID();
            objID.m_strEntryID = "00000000A1B2C3";
            Msg.Folder objFolder = new Msg.Folder(objID, "user@example.org", "0000000099", "Calendar", true);
            objFolder.m_folderPath = "Top of Information Store/Calendar";
            objFolder.m_FolderType = Msg.FolderType.Calendar;
            Msg.DistListEntry objEntry = new Msg.DistListEntry();
            objEntry.Name = "Ann"; objEntry.flags = "1"; objEntry.Type = "SMTP";
            objEntry.EmailID = "ann@example.org"; objEntry.EntryID = "00000000D4E5";

            // The round trip succeeds only when both types, and the FolderID the folder holds, can
            // be serialized.
            BinaryFormatter objFormatter = new BinaryFormatter();
            object[] arrCopy;
            using (MemoryStream objStream = new MemoryStream())
            {
                objFormatter.Serialize(objStream, new object[] { objFolder, objEntry });
                // The stream is rewound so Deserialize reads from the start, not from the end
                // where the write stopped.
                objStream.Position = 0;
                arrCopy = (object[])objFormatter.Deserialize(objStream);
            }

            Msg.Folder objFolderCopy = (Msg.Folder)arrCopy[0];
            // The copy holds its own FolderID, with the same entry ID.
            Assert.NotSame(objID, objFolderCopy.m_objFolderID);
            Assert.Equal("00000000A1B2C3", objFolderCopy.m_objFolderID.m_strEntryID);
            Assert.Equal(Msg.FolderType.Calendar, objFolderCopy.m_FolderType);
            Assert.Equal("user@example.org", objFolderCopy.m_strMailboxName);
            Assert.Equal("0000000099", objFolderCopy.m_parentFolderID);
            Assert.Equal("Calendar", objFolderCopy.m_strFolderName);
            Assert.Equal("Top of Information Store/Calendar", objFolderCopy.m_folderPath);
            Assert.True(objFolderCopy.m_isSystemFolder);

            Msg.DistListEntry objEntryCopy = (Msg.DistListEntry)arrCopy[1];
            Assert.Equal(new[] { "Ann", "1", "SMTP", "ann@example.org", "00000000D4E5" },
                new[] { objEntryCopy.Name, objEntryCopy.flags, objEntryCopy.Type, objEntryCopy.EmailID, objEntryCopy.EntryID });
        }

        #endregion

        #region NavigationInfoAttribute

        [NavigationInfo("Mailboxes", "Explorer")]
        class TaggedView { }

        class DerivedView : TaggedView { }

        [Fact]
        public void NavigationInfo_IsReadBackByReflection_AndInherited()
        {
            NavigationInfoAttribute objTag = (NavigationInfoAttribute)Attribute.GetCustomAttribute(
                typeof(TaggedView), typeof(NavigationInfoAttribute));
            Assert.Equal("Mailboxes", objTag.Name);
            Assert.Equal("Explorer", objTag.ParentContainer);

            // Inherited keeps its default (true): a subclass carries its parent's tag.
            object[] arrTags = typeof(DerivedView).GetCustomAttributes(typeof(NavigationInfoAttribute), true);
            Assert.Equal("Mailboxes", Assert.IsType<NavigationInfoAttribute>(Assert.Single(arrTags)).Name);
        }

        #endregion

        #region SysButton

        [Fact]
        public void SysButton_OnAForm_ClicksLikeAButton()
        {
            using (Form objForm = new Form())
            {
                SysButton objButton = new SysButton();
                objButton.Text = "Scan";
                objForm.Controls.Add(objButton);
                int iClicks = 0;
                objButton.Click += delegate { iClicks++; };
                // PerformClick raises Click only on a control that can be selected, which needs it
                // visible on a shown form. DoEvents lets the form finish showing first.
                objForm.Show();
                Application.DoEvents();

                objButton.PerformClick();

                Assert.Equal(1, iClicks);
                Assert.Same(objForm, objButton.FindForm());
            }
        }

        #endregion

        #region Disk item identifiers, Clone, attributes

        [Fact]
        public void DiskIDs_AreWrittenAsText_AndParsedBack()
        {
            DriveID objDrive = new DriveID("VMR1", "HD0", "3", PartType.FAT32);
            string strDrive = objDrive.IDToString();
            // Each field ends in ';': reader, item type as a number (Drive is 2), disk, drive
            // index, and drive type as a number (FAT32 is 11).
            Assert.Equal("VMR1;2;HD0;3;11;", strDrive);
            DriveID objDriveBack = new DriveID().StringToID(strDrive);
            Assert.Equal("VMR1", objDriveBack.m_ReaderID);
            Assert.Equal(DiskItemType.Drive, objDriveBack.m_objDiskItemType);
            Assert.Equal("HD0", objDriveBack.m_HDIndexOrID);
            Assert.Equal("3", objDriveBack.m_DriveIndexOrID);
            Assert.Equal(PartType.FAT32, objDriveBack.m_objDriveType);

            // As the VMDK reader builds them: the drive fields taken from the parent drive.
            SysFileID objFile = new SysFileID(objDrive, "42");
            // The constructor takes the drive's item type (2), so the file type (0) has to be set
            // afterwards.
            objFile.m_objDiskItemType = DiskItemType.File;
            string strFile = objFile.IDToString();
            // A file ID is the drive's five fields followed by the file index.
            Assert.Equal("VMR1;0;HD0;3;11;42;", strFile);
            SysFileID objFileBack = new SysFileID().StringToID(strFile);
            Assert.Equal("VMR1", objFileBack.m_ReaderID);
            Assert.Equal("3", objFileBack.m_DriveIndexOrID);
            Assert.Equal("42", objFileBack.m_FileIndexOrID);
            Assert.Equal("HD0", objFileBack.m_objParentID.m_HDIndexOrID);
            Assert.Equal(PartType.FAT32, objFileBack.m_objParentID.m_objDriveType);
            Assert.Equal(DiskItemType.File, objFileBack.m_objParentID.m_objDiskItemType);

            FolderID objFolder = new FolderID();
            objFolder.m_ReaderID = "VMR1";
            objFolder.m_objDiskItemType = DiskItemType.Folder;
            objFolder.m_HDIndexOrID = "HD0";
            objFolder.m_DriveIndexOrID = "3";
            objFolder.m_objDriveType = PartType.NTFS;
            objFolder.m_FolderIndexOrID = "5";
            string strFolder = objFolder.IDToString();
            // In the item and drive type fields, Folder is written as 1 and NTFS as 7.
            Assert.Equal("VMR1;1;HD0;3;7;5;", strFolder);
            FolderID objFolderBack = new FolderID().StringToID(strFolder);
            Assert.Equal("VMR1", objFolderBack.m_ReaderID);
            Assert.Equal("3", objFolderBack.m_DriveIndexOrID);
            Assert.Equal("5", objFolderBack.m_FolderIndexOrID);
            Assert.Equal(DiskItemType.Folder, objFolderBack.m_objParentID.m_objDiskItemType);
            Assert.Equal(PartType.NTFS, objFolderBack.m_objParentID.m_objDriveType);

            // Built from its parent drive, a folder ID is written with the drive's fields; parsing
            // another ID leaves the instance it is called on as it was.
            FolderID objFromDrive = new FolderID(objDrive, "9");
            Assert.Equal("VMR1;2;HD0;3;11;9;", objFromDrive.IDToString());
            Assert.Equal("8", objFromDrive.StringToID("VMR2;1;HD1;8;7;6;").m_DriveIndexOrID);
            Assert.Equal("8", objFile.StringToID("VMR2;0;HD1;8;7;43;").m_DriveIndexOrID);
            Assert.Equal(new[] { "3", "3" }, new[] { objFromDrive.m_DriveIndexOrID, objFile.m_DriveIndexOrID });

            // A text that is not an ID fails on its numeric fields.
            Assert.Throws<FormatException>(() => new FolderID().StringToID("VMR1;x;HD0;3;7;5;"));
        }

        [Fact]
        public void DiskItems_AreCloned_AndAttributesChecked()
        {
            TORTEZA.SysDiskItems.Folder objSource = new TORTEZA.SysDiskItems.Folder();
            objSource.FolderName = "LONGFO~1";
            objSource.FolderNameLong = "Long folder name";
            objSource.Extension = "";
            objSource.m_lSize = 4096;
            objSource.m_lSizeOnDisk = 8192;
            objSource.Created = new DateTime(2024, 5, 1, 10, 0, 0);
            objSource.Modified = new DateTime(2024, 5, 2, 11, 0, 0);
            objSource.LastAccess = new DateTime(2024, 5, 3);

            TORTEZA.SysDiskItems.Folder objCopy = new TORTEZA.SysDiskItems.Folder();
            // Clone copies names, sizes and dates and returns true. Null gives false, and any
            // other type throws on the cast.
            Assert.True(objCopy.Clone(objSource));
            Assert.Equal(new object[] { "LONGFO~1", "Long folder name", "", 4096L, 8192L },
                new object[] { objCopy.FolderName, objCopy.FolderNameLong, objCopy.Extension, objCopy.Size, objCopy.SizeOnDisk });
            Assert.Equal(new[] { objSource.Created, objSource.Modified, objSource.LastAccess },
                new[] { objCopy.Created, objCopy.Modified, objCopy.LastAccess });
            Assert.False(objCopy.Clone(null));
            Assert.Throws<InvalidCastException>(() => objCopy.Clone("not a folder"));

            // m_dwAttributes holds the FileAttributes bits as a uint, and the checks below test
            // bits of it.
            objCopy.m_dwAttributes = (uint)(FileAttributes.Hidden | FileAttributes.ReadOnly | FileAttributes.Directory);
            Assert.True(objCopy.isHidden());
            Assert.True(objCopy.isReadOnly());
            Assert.False(objCopy.isCompressed());
            Assert.True(objCopy.CheckAttribute((uint)(FileAttributes.Hidden | FileAttributes.Directory)));
            // Every asked bit must be set.
            Assert.False(objCopy.CheckAttribute((uint)(FileAttributes.Hidden | FileAttributes.Compressed)));
        }

        #endregion
    }
}
