using System;
using System.Runtime.InteropServices;
using TORTEZA.FileSystemItems;

namespace TORTEZA.FAT32Reader
{
    /// <summary>
    /// The on-disk structures of FAT32 and the folder id of its reader.
    /// </summary>
    internal class FAT32CommonStructures
    {
        /// <summary>
        /// A 32-byte short (8.3) directory entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct FATShortEntry
        {
            /// <summary>
            /// Pack = 1 and the fixed array sizes keep this struct at exactly 32 bytes
            /// (8+3+1+1+1+2+2+2+2+2+2+2+4), which matches the on-disk entry that
            /// Marshal.PtrToStructure reads.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] FileName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] FileExtension;
            public byte FileAttributes;
            public byte Reserved;
            public byte CreateTimeTenth;
            public ushort CreateTime;
            public ushort CreateDate;
            public ushort LastAccessDate;
            /// <summary>High word of the start cluster.</summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] StartClusterHigh;
            public ushort ModifyTime;
            public ushort ModifyDate;
            /// <summary>Low word of the start cluster.</summary>
            public ushort StartClusterLow;
            public uint SizeOfFile;
        }

        /// <summary>
        /// A 32-byte long file name entry (attribute 0x0F): 13 UTF-16 characters in three parts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct FATLongEntry
        {
            /// <summary>
            /// This is also exactly 32 bytes. The attribute byte sits at offset 11 in both layouts,
            /// so an entry can be read as a short entry first and checked for 0x0F.
            /// </summary>
            public byte SequenceNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public byte[] FileNameFirstPart;
            public byte Attributes;
            public byte Type;
            public byte Checksum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] FileNameSecondPart;
            /// <summary>
            /// The FAT format keeps this field zero in long-name entries, and the reader does not
            /// read it.
            /// </summary>
            public ushort StartClusterLow;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] FileNameThirdPart;
        }

        /// <summary>
        /// A folder id that also keeps the folder's first cluster.
        /// </summary>
        [Serializable]
        public class FAT32FolderID : FolderID
        {
            /// <summary>
            /// ReadNode takes ClusterNo from the "." entry, and ProcessChildNodes expects every
            /// queued folder to carry this type. The inherited FolderNodeNumber holds a sector
            /// number.
            /// </summary>
            public int ClusterNo { get; set; }
        }
    }
}
