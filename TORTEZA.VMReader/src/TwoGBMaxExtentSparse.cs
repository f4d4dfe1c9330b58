/*
 * Reader for the twoGbMaxExtentSparse disk type, built on VMReaderManager and using its shared
 * stream, first grain entry and helpers. Only partition boot sector reading is implemented:
 * readPartBootSect maps the partition start to its grain, reads the 512-byte boot sector, and for
 * NTFS locates the MFT's grain entry, registers the drive and starts readNTFSPartition. GetFile,
 * GetFolder, Read and ScanFileSystem return null or false.
 */
using System;
using System.IO;

using TORTEZA.SysDiskItems;
using TORTEZA.VMwareCommon;


namespace TORTEZA.VMReader
{
    [Serializable]
    class TwoGBMaxExtentSparse : VMReaderManager
    {
        internal TwoGBMaxExtentSparse() { }
        /// <summary>
        /// infoParams is not used; only the disk type is set.
        /// </summary>
        internal TwoGBMaxExtentSparse(DiskInfoParams infoParams)
        {
           m_VMDiskType=VMDKType.twoGbMaxExtentSparse;             
        }

        internal override SysFile GetFile(SysFileID p_objFileID, GetParams p_objGetParams)
        {
            return null;
        }
        internal override Folder GetFolder(FolderID p_objFolderID, GetParams p_objGetParams)
        {
            return null;
        }

        public override byte[] Read(ReadParams p_objReadParams)
        {
            return null;
        }
        /// <summary>
        /// Reads the 32-bit entry at the current m_fileStream position without seeking or locking,
        /// so the caller must set Position first.
        /// </summary>
        GrainTableEntry readGTEntry()
        {

            GrainTableEntry GTEntry = new GrainTableEntry();

            GTEntry.EntryFileOffset = m_fileStream.Position;
            GTEntry.extentIndex = 0;
            GTEntry.valueAtEntry.Sectors = m_binReader.ReadUInt32();
            return GTEntry;

        }

        internal override bool readPartBootSect(PartitionInfo partInfo)
        {
            bool bRetVal = false;
            try
            {

                byte[] bytBootRecBuf;
                VMDrive vmDrive = InitDriveVars(ref partInfo);

                int iRemainder = 0;

                // Gives the partition's grain entry position relative to the first grain table and
                // the partition start's offset inside its grain.
                int iGPos = virtualOffToGrainPos(partInfo.PartStartOff.SectToBytes,
                    out iRemainder);

                ////boot is stored in 1st grain
                vmDrive.m_lPartGPos = m_fileStream.Position = m_FirstGrainEntry.EntryFileOffset + iGPos;
                vmDrive.m_iPartPosRem = iRemainder;

                vmDrive.m_lPartGPos = m_fileStream.Position;

                GrainTableEntry GEntry = readGTEntry();

                // The boot sector is read from the grain's data start plus that offset.
                if (getBuffer(GEntry.valueAtEntry.SectToBytes + iRemainder,
                    512, out bytBootRecBuf))
                {
                    MemoryStream objBootMemStream = new MemoryStream(bytBootRecBuf);
                    BinaryReader objBinReader = new BinaryReader(objBootMemStream);

                    bool bFSFound = false;
                    if (partInfo.driveType == (int)PartType.NTFS)
                    {
                        bFSFound = SetDriveID(vmDrive, bFSFound);

                        // From the start this moves to 0x0B, the NTFS bytes-per-sector field;
                        // sectors per cluster follows at 0x0D, and the MFT cluster number is the
                        // 64-bit value at 0x30.
                        objBootMemStream.Position += 0xB;
                        vmDrive.BytesPerSector = objBinReader.ReadInt16();

                        vmDrive.SectorsPerCluster = objBinReader.ReadByte();

                        ///MftStartClusterNo
                        objBootMemStream.Position = 0x30;
                        vmDrive.m_lMFTClusterNo = objBinReader.ReadInt64();

                        // MFT offset from the partition start in bytes; cluster 786432 with a
                        // 4096-byte cluster gives 3221225472.
                        long lMftClustOffset = (vmDrive.m_lMFTClusterNo *
                            vmDrive.ClusterSize);

                        // The MFT is counted from the partition's place inside its grain, and
                        // getMFTOffset adds the MFT's own place inside its grain.
                        int iGPosMFT = this.virtualOffToGrainPos(lMftClustOffset + vmDrive.m_iPartPosRem, out iRemainder);
                        // From here m_iPartPosRem holds the MFT's offset inside its grain, no
                        // longer the partition's.
                        vmDrive.m_iPartPosRem = iRemainder;
                        m_fileStream.Position = vmDrive.m_lPartGPos + iGPosMFT;

                        //////pick up GrainEntry of MFT                      
                        vmDrive.m_MFTGTEntry = readGTEntry();

                        raiseDriveFoundEvent(vmDrive);
                        // Dictionary.Add throws on a duplicate drive key; the catch below logs it
                        // and the method returns false.
                        m_dictAllDrives.Add(vmDrive.driveID.m_DriveIndexOrID, vmDrive);
                        readNTFSPartition(vmDrive);


                    }
                    // When bFSFound is still false, including NTFS after SetDriveID returned false
                    // and the drive was already read, this logs and returns false without a
                    // completion event.
                    if (!bFSFound)
                    {
                        m_objLogFile.LogError("TwoGBMaxExtentSparse", "readPartBootSect", "Partition Type is not Supported");
                        return bRetVal;
                    }


                }
                else
                {
                    return bRetVal;
                }

                // Reached only after the boot sector was read and a file system was found.
                raiseDriveCompletionEvent(vmDrive.m_objDriveID);
                bRetVal = true;

            }
            catch (Exception e)
            {
                m_objLogFile.LogError("TwoGBMaxExtentSparse", "readPartBootSect", e);
            }

            return bRetVal;
        }

        internal override bool ScanFileSystem()
        {
            return false;
        }
    }
}
