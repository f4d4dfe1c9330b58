using System;

namespace TORTEZA.VMReader
{
	/// <summary>
	/// Reader for a flat disk. Partition starts are used directly as byte offsets, so no grain
	/// table entries are read.
	/// </summary>
	[System.Serializable]
	internal class TwoGBMaxExtentFlat : VMReaderManager
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal TwoGBMaxExtentFlat()
		{
			Runtime.RuntimeInit.Initialize();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal TwoGBMaxExtentFlat(DiskInfoParams infoParams)
		{
			Runtime.RuntimeInit.Initialize();
			this.m_VMDiskType = VMDKType.twoGbMaxExtentFlat;
			this.init(infoParams);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal override TORTEZA.SysDiskItems.SysFile GetFile(TORTEZA.SysDiskItems.SysFileID p_objFileID, TORTEZA.VMwareCommon.GetParams p_objGetParams)
		{
			TORTEZA.SysDiskItems.SysFile result = null;
			try
			{
				var itemByID = this.GetItemByID(p_objFileID.m_DriveIndexOrID, p_objFileID.m_FileIndexOrID);
				// Null when the item is missing. An item of another type makes the cast throw,
				// which is caught and logged, so null is returned.
				if (itemByID != null && itemByID.m_objGenericItem != null)
				{
					result = (TORTEZA.SysDiskItems.SysFile)itemByID.m_objGenericItem;
				}
			}
			catch (System.Exception exception)
			{
				VMReaderManager.m_objLogFile.LogError("TwoGBMaxExtentFlat", "GetFile with GetParams", exception);
			}
			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal override TORTEZA.SysDiskItems.Folder GetFolder(TORTEZA.SysDiskItems.FolderID p_objFolderID, TORTEZA.VMwareCommon.GetParams p_objGetParams)
		{
			TORTEZA.SysDiskItems.Folder result = null;
			try
			{
				var itemByID = this.GetItemByID(p_objFolderID.m_DriveIndexOrID, p_objFolderID.m_FolderIndexOrID);
				if (itemByID != null && itemByID.m_objGenericItem != null)
				{
					result = (TORTEZA.SysDiskItems.Folder)itemByID.m_objGenericItem;
				}
			}
			catch (System.Exception exception)
			{
				VMReaderManager.m_objLogFile.LogError("TwoGBMaxExtentFlat", "GetFolder with GetParams", exception);
			}
			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public override byte[] Read(ReadParams p_objReadParams)
		{
			byte[] result = null;
			try
			{
				this.ReadFlatFileData(p_objReadParams, ref result);
			}
			catch (System.Exception exception)
			{
				VMReaderManager.m_objLogFile.LogError("TwoGBMaxExtentFlat", "Read", exception);
			}
			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal override bool readPartBootSect(PartitionInfo partInfo)
		{
			bool result = false;
			try
			{
				byte[] readBuffer = null;
				var vmdrive = this.InitDriveVars(ref partInfo);
				// The partition start in bytes is both the saved position and the place the boot
				// sector is read from.
				vmdrive.m_lPartGPos = partInfo.PartStartOff.SectToBytes;
				if (!this.getBuffer(vmdrive.m_lPartGPos, 512, out readBuffer))
				{
					return result;
				}
				var pReadStream = new System.IO.MemoryStream(readBuffer);
				var bReader = new System.IO.BinaryReader(pReadStream);
				var bIsDriveSupported = false;
				if (partInfo.driveType == (int)TORTEZA.SysDiskItems.PartType.NTFS)
				{
					bIsDriveSupported = this.SetDriveID(vmdrive, bIsDriveSupported);
					// Offset 11 (0x0B) holds bytes per sector as 2 bytes, so sectors per cluster
					// follows at 13.
					pReadStream.Position = 11L;
					vmdrive.BytesPerSector = bReader.ReadInt16();
					vmdrive.SectorsPerCluster = bReader.ReadByte();
					// Offset 48 (0x30) holds the MFT's starting cluster as 64 bits. No MFT grain
					// entry is read here.
					pReadStream.Position = 48L;
					vmdrive.m_lMFTClusterNo = bReader.ReadInt64();
					this.raiseDriveFoundEvent(vmdrive);
					// The drive is registered before readNTFSPartition walks it.
					this.m_dictAllDrives.Add(vmdrive.driveID.m_DriveIndexOrID, vmdrive);
					this.readNTFSPartition(vmdrive);
				}
				// Non-NTFS partitions are logged and return false, and no completion event is
				// raised.
				if (!bIsDriveSupported)
				{
					VMReaderManager.m_objLogFile.LogError("TwoGBMaxExtentFlat", "readPartBootSect", "Partition Type is not Supported");
					return result;
				}
				this.raiseDriveCompletionEvent(vmdrive.m_objDriveID);
				result = true;
			}
			catch (System.Exception exception)
			{
				VMReaderManager.m_objLogFile.LogError("TwoGBMaxExtentFlat", "readPartBootSect", exception);
			}
			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal override bool ScanFileSystem()
		{
			bool result = false;
			try
			{
				this.initStreams();
				byte[] objBuffer;
				// The MBR is read from virtual offset 0.
				if (this.getBuffer(0L, 512, out objBuffer))
				{
					result = this.readMBR(objBuffer);
				}
			}
			catch (System.Exception exception)
			{
				VMReaderManager.m_objLogFile.LogError("TwoGBMaxExtentFlat", "ScanFileSystem", exception);
			}
			return result;
		}
	}
}
