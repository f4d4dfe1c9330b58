/*
 * Reads a monolithic sparse disk, where data lives in grains located through grain-table entries.
 * The constructor builds the GrainStream before init and converts the header's redundant
 * grain-directory offset and grain size from sectors to bytes. ScanFileSystem reads the MBR from
 * the first grain; readPartBootSect turns the partition start into a grain-table position and
 * remainder, reads the boot sector through that entry, then finds the grain-table entry holding
 * the MFT and stores it on the drive. Read goes through ReadSparseFileData, and GetFile and
 * GetFolder return items already registered by the scan.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using TORTEZA.VMwareCommon;
using Logger;
using TORTEZA.DiskReader;
using TORTEZA.SysDiskItems;

namespace TORTEZA.VMReader
{
	[Serializable]
	class MonolithicSparse : VMReaderManager
	{
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		internal MonolithicSparse() : base() 
		{
		}

		#region "Constructor"

		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		internal MonolithicSparse(DiskInfoParams infoParams) : base()
		{
			m_VMDiskType = VMDKType.monoithicSparse;
			m_GrainStrm = new GrainStream(infoParams, m_VMDiskType);
			init(infoParams);
            m_lGDOffset = infoParams.m_SparseHeader.rgdOffset.SectToBytes;
						
			// Grain size in sectors becomes bytes, e.g. 128 sectors × 512 = 65536 bytes per grain.
			m_iGrainSize = (int) infoParams.m_SparseHeader.grainSize.SectToBytes;
		}

		#endregion

		#region "Methods defined in Abstract Class"

		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		internal override SysFile GetFile(SysFileID p_objFileID, GetParams p_objGetParams)
		{
			SysFile readFile = null;

			try
			{
				ItemParams itmParams = GetItemByID( p_objFileID.m_DriveIndexOrID, p_objFileID.m_FileIndexOrID );

				if( null != itmParams && null != itmParams.m_objGenericItem )
				{
					readFile = (SysFile)itmParams.m_objGenericItem;
				}				
			}
			catch(Exception ex)
			{
				m_objLogFile.LogError("MonolithicSparse","GetFile with GetParams",ex);
			}

			return readFile;
		}

		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		internal override TORTEZA.SysDiskItems.Folder GetFolder(TORTEZA.SysDiskItems.FolderID p_objFolderID, GetParams p_objGetParams)
		{
			TORTEZA.SysDiskItems.Folder retVal = null;

			try
			{
				ItemParams itmParams = GetItemByID( p_objFolderID.m_DriveIndexOrID, p_objFolderID.m_FolderIndexOrID );

				if( null != itmParams && null != itmParams.m_objGenericItem )
				{
					retVal = (TORTEZA.SysDiskItems.Folder)itmParams.m_objGenericItem;
				}				
			}
			catch(Exception ex)
			{
				m_objLogFile.LogError("MonolithicSparse","GetFolder with GetParams",ex);
			}
			
			return retVal;
		}

		#endregion

		#region "Methods useful for Read Operations"
		
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		public override byte[] Read(ReadParams p_objReadParams)
		{
			byte[] data = null;

			try
			{
				ReadSparseFileData( p_objReadParams, ref data );
			}
			catch(Exception ex)
			{
				m_objLogFile.LogError("MonolithicSparse","Read", ex);
			}


			return data;
		}	

		/// <summary>
		/// Reads one 32-bit grain-table entry at the current stream position, so callers must seek
		/// first; the position before the read is kept in EntryFileOffset, and the value is a
		/// sector number in the disk file. extentIndex is 0 because a monolithic disk has one file.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		private GrainTableEntry readGTEntry()
		{
			GrainTableEntry gt = new GrainTableEntry();
			
			gt.EntryFileOffset = m_fileStream.Position;
			gt.extentIndex = 0;
			gt.valueAtEntry.Sectors = m_binReader.ReadUInt32();
				
			return gt;
		}
		
		#endregion

		#region "Partition Level Methods"

		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		internal override bool readPartBootSect(PartitionInfo partInfo)
		{
			bool retVal = false;
			
			try
			{
				byte[] readBuffer = null;
		
				VMDrive curPartition = InitDriveVars(ref partInfo);

				int iRemainder = 0;
				// virtualOffToGrainPos splits the partition's byte offset into a value added to
				// the first grain-table entry's file position and a remainder inside the grain.
				int iGtEntry = this.virtualOffToGrainPos(partInfo.PartStartOff.SectToBytes, out iRemainder ); 
	
				curPartition.m_lPartGPos = m_fileStream.Position = m_FirstGrainEntry.EntryFileOffset + iGtEntry;
				curPartition.m_iPartPosRem = iRemainder;
				//Above three steps are done only to read the First GT entry.
					
				curPartition.m_lPartGPos = m_fileStream.Position;

				GrainTableEntry gte1 = readGTEntry();
					
				//NTFS
				if( false == this.getBuffer(gte1.valueAtEntry.SectToBytes + iRemainder, 512, out readBuffer ) )
				{		
					return retVal;
				}
				MemoryStream pReadStream = new MemoryStream(readBuffer);
				BinaryReader bReader = new BinaryReader(pReadStream);
										
				bool bIsDriveSupported = false;
					
				if( (int)PartType.NTFS == partInfo.driveType )
				{
					bIsDriveSupported = SetDriveID( curPartition, bIsDriveSupported );

					// Same NTFS boot-sector offsets as the flat reader: 0x0B bytes per sector,
					// 0x0D sectors per cluster, 0x30 MFT cluster number.
					pReadStream.Position = 0x0B;
	
					curPartition.BytesPerSector = bReader.ReadInt16();
					curPartition.SectorsPerCluster = bReader.ReadByte();
		
					pReadStream.Position = 0x30;

					curPartition.m_lMFTClusterNo = bReader.ReadInt64();

					// MFT byte offset from the partition start, e.g. cluster 786432 × 4096 bytes =
					// 3221225472; ClusterSize uses the two values just read, so this must follow
					// them.
					long lMFTSeekOffset = curPartition.m_lMFTClusterNo * curPartition.ClusterSize;
					int iRemainder1 = 0;
					int iGtEntry1 = this.virtualOffToGrainPos(lMFTSeekOffset + iRemainder, out iRemainder1 );
					// getMFTOffset adds this to the grain: the MFT's own place inside its grain.
					curPartition.m_iPartPosRem = iRemainder1;

					// The MFT's grain-table entry is found relative to the partition's entry
					// position saved in m_lPartGPos, then read and kept on the drive.
					m_fileStream.Position = curPartition.m_lPartGPos + iGtEntry1;
					curPartition.m_MFTGTEntry = readGTEntry();
				
					raiseDriveFoundEvent(curPartition);

					m_dictAllDrives.Add(curPartition.driveID.m_DriveIndexOrID,curPartition);

					readNTFSPartition(curPartition);
				}					

				// Non-NTFS partitions return false here after the log, without a completion event.
				if( false == bIsDriveSupported )
				{
					m_objLogFile.LogError("MonolithicSparse","readPartBootSect", "Partition Type is not Supported");
					return retVal;
				}

				raiseDriveCompletionEvent(curPartition.m_objDriveID);

				retVal = true;
			}
			catch(Exception ex)
			{
				m_objLogFile.LogError("MonolithicSparse","readPartBootSect", ex);
			}

			return retVal;
		}
		#endregion

		#region "FileSystem Level Methods"

		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		internal override bool ScanFileSystem()
		{
			bool blnSuccess = false;
			byte[] objBuffer = null;

			try
			{
				//Initialize File streams, based on the disk Type.
				initStreams();
				 //For Monolithic Sparse Disk, reading data which is in the first grain(512 bytes).
				if(getBuffer(m_FirstGrainEntry.valueAtEntry.SectToBytes, 512, out objBuffer))
				{
					//Read MBR to get partitions
					blnSuccess = readMBR(objBuffer);
				}
			}

			catch(Exception x)
			{
				m_objLogFile.LogError("MonolithicSparse","ScanFileSystem", x);
			}

			return blnSuccess;
		}
		#endregion
	}
}
