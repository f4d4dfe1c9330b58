/*
 * Declares disk and VMDK kinds, plus serializable partition and sector records in which the
 * partition start and size are sector counts that are turned into bytes on request.
 */
using System;

namespace TORTEZA.VMwareCommonStructures
{
    public enum DiskType
    {
        HardDisk,
        VMDK,
        VHD
    }
    enum VMDKType
    {
        /// <summary>
        /// None is the zero value, so it is what a default VMDKType holds.
        /// </summary>
        None = 0,
        twoGbMaxExtentSparse,
        twoGbMaxExtentFlat,
        monolithicFlat,
        monoithicSparse
    }


    /// <summary>
    /// Class to define PartitionInfo struct
    /// </summary>
    [Serializable]
    public struct PartitionInfo
    {
        internal byte BootIndicator;
        internal byte StartHead;
        internal byte StartSector;
        internal byte StartCylinder;
        internal byte driveType;
        internal SectorType PartStartOff;
        internal SectorType PartSize;
    }

    /// <summary>
    /// Structure to define sector
    /// </summary>
    [Serializable]
    internal struct SectorType
    {
        internal uint Sectors;

        //Return bytes
        internal UInt64 SectToBytes
        {
            // Multiplying by a ulong widens the uint count first, so 2048 sectors give 1,048,576
            // bytes, and even the largest count cannot overflow.
            get { return Sectors * 512UL; }
        }
    }

}
