using System;
using System.Collections.Generic;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// A file found by a file system reader: its dates, sizes, the offsets and sizes of its data
    /// runs, and the folders that hold it. The VMDK stream its content is read through is not
    /// part of a saved scan.
    /// </summary>
    [Serializable]
    public class SysFile
    {
        /// <summary>
        /// NonSerialized, so after deserialization this is null and VMReaderStream must be set
        /// again before use.
        /// </summary>
        [NonSerialized]
        private VMDKStreamReader.VMDKStreamReader m_objVMReaderStream;

        public string Name { get; set; }

        public DateTime Created { get; set; }

        public DateTime Modified { get; set; }

        public DateTime LastAccess { get; set; }

        public long ActualSize { get; set; }

        public long SizeOnDisk { get; set; }

        public List<long> Offsets { get; set; }

        public List<long> Sizes { get; set; }

        public bool IsDataResident { get; set; }

        public bool Deleted { get; set; }

        public List<FolderID> ParentFolderIDs { get; set; }

        public List<string> ParentFolderNames { get; set; }

        public List<string> FilePath { get; set; }

        public FileID FileID { get; set; }

        /// <summary>
        /// An explicit backing field is needed because [NonSerialized] applies to fields, not to
        /// properties.
        /// </summary>
        public VMDKStreamReader.VMDKStreamReader VMReaderStream
        {
            get { return m_objVMReaderStream; }
            set { m_objVMReaderStream = value; }
        }
    }
}
