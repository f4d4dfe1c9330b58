/*
 * Reads a monolithic flat disk, where virtual disk offsets map straight to file offsets.
 * ScanFileSystem opens the streams and passes the MBR at offset 0 to readMBR in the base class.
 * For each partition, readPartBootSect reads the boot sector at the partition start, records NTFS
 * geometry and the MFT cluster, registers the drive and walks it. Read hands data requests to
 * ReadFlatFileData, and GetFile and GetFolder look items up by ID among those already scanned.
 * Each step logs exceptions and returns null or false rather than throwing.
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
	class MonolithicFlat : VMReaderManager
	{
		
		/// <summary>
		/// Parameterless form used by VMReaderFactory when deserializing; it sets no disk type and
		/// does not call init, so state comes from DeSerialize.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		internal MonolithicFlat() : base() 
		{
		}

		#region "Constructor"

		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		internal MonolithicFlat(DiskInfoParams infoParams) : base()
		{
			m_VMDiskType = VMDKType.monolithicFlat;
			init(infoParams);
		}

		#endregion

		#region "Methods defined in Abstract Class"

		/// <summary>
		/// Returns only items already registered by the scan; an unknown ID gives null, and an item
		/// that is not a SysFile throws InvalidCastException, which is logged and also gives null.
		/// </summary>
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
				m_objLogFile.LogError("MonolithicFlat","GetFile with GetParams",ex);
			}

			return readFile;
		}
		
		[System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
		internal override TORTEZA.SysDiskItems.Folder GetFolder(SysDiskItems.FolderID p_objFolderID, GetParams p_objGetParams)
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
				m_objLogFile.LogError("MonolithicFlat","GetFolder with GetParams",ex);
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
				ReadFlatFileData(p_objReadParams,ref data);
			}
			catch(Exception ex)
			{
				m_objLogFile.LogError("MonolithicFlat","Read",ex);
			}

			return data;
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
				//For Mono Flat, there is no need to go through the Partition Information
				curPartition.m_lPartGPos = partInfo.PartStartOff.SectToBytes;

				// A failed 512-byte read leaves the drive unregistered and returns false.
				if(false == getBuffer(curPartition.m_lPartGPos, 512, out readBuffer ))
				{		
					return retVal;
				}

				MemoryStream pReadStream = new MemoryStream(readBuffer);
				BinaryReader bReader = new BinaryReader(pReadStream);

				bool bIsDriveSupported = false;

				if((int)PartType.NTFS == partInfo.driveType)
				{
					bIsDriveSupported = SetDriveID(curPartition,bIsDriveSupported);
					
					curPartition.FileSystem = PartType.NTFS;

					// NTFS boot sector layout: bytes per sector is the 16-bit value at offset 11,
					// followed by sectors per cluster at 13; the 64-bit MFT cluster number is at
					// offset 48.
					pReadStream.Position = 11;

					curPartition.BytesPerSector = bReader.ReadInt16();
					curPartition.SectorsPerCluster = bReader.ReadByte();
		
					pReadStream.Position = 48;

					curPartition.m_lMFTClusterNo = bReader.ReadInt64();
				

					raiseDriveFoundEvent(curPartition);

					// Add throws if this drive ID is already present; the catch logs it and the
					// method returns false without the completion event.
					m_dictAllDrives.Add(curPartition.driveID.m_DriveIndexOrID,curPartition);

					readNTFSPartition(curPartition);
				}	
				
				// Any type other than NTFS ends here with false, and no completion event is
				// raised.
				if(false == bIsDriveSupported)
				{
					m_objLogFile.LogError("MonolithicFlat","readPartBootSect", "Partition Type is not Supported");
					return retVal;
				}

				raiseDriveCompletionEvent(curPartition.m_objDriveID);

				retVal = true;
			}
			catch(Exception ex)
			{
				m_objLogFile.LogError("MonolithicFlat","readPartBootSect", ex);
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
				//Read First 512 bytes of Data, this is the MBR of the disk.
				if(getBuffer(0, 512, out objBuffer))
				{
					blnSuccess = readMBR(objBuffer);
				}
			}
			catch(Exception x)
			{
				m_objLogFile.LogError("MonolithicFlat", "ScanFileSystem", x);
			}

			return blnSuccess;
		}
		#endregion
	}
}
