using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TORTEZA.ExchangeWriter;
using TORTEZA.SysMessagingItems;
using TORTEZA.Writer;
using TORTEZA.Writer.IMailboxWriter;
using Xunit;

namespace TORTEZA.Tests
{
    /// <summary>
    /// Folders and items exported into a mailbox (the stand-in of stubs/ADExchangeManager,
    /// kept under the writer's temp path as &lt;server&gt;/&lt;account&gt;/folders/items).
    /// </summary>
    public class ExchangeWriterTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own mailbox folder,
        /// deleted in Dispose.
        /// </summary>
        private readonly string m_strTemp = Path.Combine(Path.GetTempPath(), "torteza-" + Guid.NewGuid().ToString("N"));
        private readonly List<ItemInfo> m_lstSuccess = new List<ItemInfo>();
        private readonly List<ItemInfo> m_lstFailure = new List<ItemInfo>();

        public void Dispose()
        {
            if (Directory.Exists(m_strTemp))
            {
                Directory.Delete(m_strTemp, true);
            }
        }

        private IMailboxWriter Logon()
        {
            // Arguments are temp path, account, then server; the mailbox lands in
            // <temp>/exchange01/alice.
            IMailboxWriter objWriter = new ExchangeWriterFactory().CreateInstance(m_strTemp, "alice", "exchange01");
            Assert.NotNull(objWriter);
            objWriter.OnExportSuccess += m_lstSuccess.Add;
            objWriter.OnExportFailure += m_lstFailure.Add;
            return objWriter;
        }

        private static Folder NewFolder(string p_strParentID, string p_strName)
        {
            Folder objFolder = new Folder();
            objFolder.m_strMailboxName = "alice";
            objFolder.m_parentFolderID = p_strParentID;
            objFolder.m_strFolderName = p_strName;
            return objFolder;
        }

        private static CreateParams NewItem(string p_strName)
        {
            DistListEntry objEntry = new DistListEntry();
            objEntry.Name = p_strName;
            objEntry.EmailID = p_strName.ToLowerInvariant() + "@example.org";
            CreateParams objParams = new CreateParams();
            objParams.objGenericMsgItem = objEntry;
            return objParams;
        }

        [Fact]
        public void FoldersAndItemsAreExportedIntoTheMailbox()
        {
            IMailboxWriter objWriter = Logon();
            // An empty parent id puts the folder at the mailbox root.
            Folder objInbox = NewFolder("", "Inbox");
            // The parent id is the parent's path in the mailbox. Inbox must be added first,
            // because a folder under a missing parent is refused.
            Folder objSub = NewFolder("Inbox", "Project notes");
            Assert.True(objWriter.AddFolder(objInbox));
            Assert.True(objWriter.AddFolder(objSub));

            string strMailbox = Path.Combine(m_strTemp, "exchange01", "alice");
            var lstExpected = new List<KeyValuePair<Folder, string>>
            {
                new KeyValuePair<Folder, string>(objInbox, "Ann Lee"),
                new KeyValuePair<Folder, string>(objInbox, "Bob Stone"),
                new KeyValuePair<Folder, string>(objSub, "Carla Díaz"),
            };
            foreach (var objPair in lstExpected)
            {
                Assert.True(objWriter.AddItem(objPair.Key, NewItem(objPair.Value)));
            }
            objWriter.Release();

            Assert.Empty(m_lstFailure);
            // Success events come in AddItem order, so m_lstSuccess[i] pairs with lstExpected[i].
            Assert.Equal(lstExpected.Count, m_lstSuccess.Count);
            for (int i = 0; i < lstExpected.Count; i++)
            {
                ItemInfo objInfo = m_lstSuccess[i];
                Assert.Equal(objWriter.GetWriterID().ToString(), objInfo.ReaderID);
                // For Inbox the parent id is empty, and Path.Combine skips that empty segment.
                string strFile = Path.Combine(strMailbox, lstExpected[i].Key.m_parentFolderID, lstExpected[i].Key.m_strFolderName, objInfo.EntryID);
                using (FileStream objStream = File.OpenRead(strFile))
                {
                    DistListEntry objStored = (DistListEntry)new BinaryFormatter().Deserialize(objStream);
                    Assert.Equal(lstExpected[i].Value, objStored.Name);
                }
            }
            // Only the two items count; the subfolder is a directory, not a file.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(strMailbox, "Inbox")).Length);
        }

        [Fact]
        public void Refusals_FailOrAnswerFalse()
        {
            // An empty account gives no writer at all.
            Assert.Null(new ExchangeWriterFactory().CreateInstance(m_strTemp, "", "exchange01"));

            IMailboxWriter objWriter = Logon();
            Folder objInbox = NewFolder("", "Inbox");
            Assert.True(objWriter.AddFolder(objInbox));
            // A folder under a parent the mailbox does not hold is refused, and so is an item in it.
            Folder objOrphan = NewFolder("Archive", "2019");
            Assert.False(objWriter.AddFolder(objOrphan));
            Assert.False(objWriter.AddItem(objOrphan, NewItem("Dan")));
            // The two refusals above raise a single failure event between them.
            Assert.Single(m_lstFailure);
            Assert.Equal(objWriter.GetWriterID().ToString(), m_lstFailure[0].ReaderID);
            // A refused item is given no entry id.
            Assert.Null(m_lstFailure[0].EntryID);

            // A null folder or null params answer false with no event.
            Assert.False(objWriter.AddItem(null, NewItem("Eve")));
            Assert.False(objWriter.AddItem(objInbox, null));
            Assert.Single(m_lstFailure);

            // After Release the mailbox takes nothing more.
            objWriter.Release();
            Assert.False(objWriter.AddItem(objInbox, NewItem("Fay")));
            // After Release a refused item does raise a failure event.
            Assert.Equal(2, m_lstFailure.Count);
            Assert.Empty(m_lstSuccess);
            // Refusals leave nothing on disk: no orphan directory and no item file.
            Assert.False(Directory.Exists(Path.Combine(m_strTemp, "exchange01", "alice", "Archive")));
            Assert.Empty(Directory.GetFiles(Path.Combine(m_strTemp, "exchange01", "alice", "Inbox")));
        }
    }
}
