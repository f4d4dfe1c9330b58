/*
 * Represents one partition of a virtual disk: it keeps boot-sector geometry, where the partition
 * and its MFT sit in the disk file, and a map from folder IDs to children, and forwards GetFile
 * and GetFolder to the VMReaderManager that scanned it. Each forwarder logs exceptions and returns
 * null.
 */
using System;
using System.Collections;
using System.IO;
using Logger;

using TORTEZA.DiskReader;
using TORTEZA.SysDiskItems;
using TORTEZA.VMwareCommon;

using System.Runtime.CompilerServices;

namespace TORTEZA.VMReader
{
	[Serializable]
	class VMDrive : Drive
	{
		internal static Logger.ExceptionLogger m_objLogFile;
		[NonSerialized]
		internal VMReaderManager m_VMReader;
		internal int m_iRootInodeNo;

		internal Int16 BytesPerSector;
		internal byte SectorsPerCluster;

		internal VMFile m_objMFTFile;

		internal SectorType m_PartStartOffset;
		/// <summary>
		/// Set by readPartBootSect: the partition's byte offset for flat disks, or the file
		/// position of its grain-table entry for sparse ones.
		/// </summary>
		internal long m_lPartGPos;
		/// <summary>
		/// Offset inside a grain; on sparse disks it ends up holding the MFT's remainder rather
		/// than the boot sector's.
		/// </summary>
		internal int m_iPartPosRem;
		internal long m_lMFTClusterNo;

		internal GrainTableEntry m_MFTGTEntry;

		internal LeafNodeDictionary<int,ArrayList> m_dictFolderIDToChildItems;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static VMDrive()
		{
			m_objLogFile = new ExceptionLogger(string.Empty);
		}

		#region "Constructor"

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal VMDrive() : base()
		{
			m_dictFolderIDToChildItems = new LeafNodeDictionary<int,ArrayList>();
			base.driveID = new SysDiskItems.DriveID();
		}

		#endregion

		#region "Properties"

		/// <summary>
		/// For example 8 sectors per cluster × 512 bytes = 4096; both values are 0 until the boot
		/// sector is read, giving 0.
		/// </summary>
		internal int ClusterSize
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.SectorsPerCluster * this.BytesPerSector;
			}
		}
		#endregion
		
		#region "Methods used to GetData/Stream"

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override SysFile GetFile(SysFileID p_objFileID, object p_objGetParams)
		{
			SysFile retFile = null;
			
			try
			{
				retFile = m_VMReader.GetFile(p_objFileID, (GetParams)p_objGetParams);
			}
			catch(Exception x)
			{
				m_objLogFile.LogError("VMDrive","GetFile with getParams", x);
			}

			return retFile;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override SysFile GetFile(SysFileID p_objFileID)
		{
			SysFile retFile = null;

			try
			{
				retFile = m_VMReader.GetFile(p_objFileID);				
			}
			catch(Exception x)
			{
				m_objLogFile.LogError("VMDrive","GetFile",x);
			}

			return retFile;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override TORTEZA.SysDiskItems.Folder GetFolder(TORTEZA.SysDiskItems.FolderID p_objFolderID, object p_objGetParams)
		{
			TORTEZA.SysDiskItems.Folder retFolder = null;

			try
			{
				retFolder = m_VMReader.GetFolder(p_objFolderID, (GetParams)p_objGetParams);
			}
			catch(Exception x)
			{
				m_objLogFile.LogError("VMDrive","GetFolder with GetParams",x);
			}

			return retFolder;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override TORTEZA.SysDiskItems.Folder GetFolder(TORTEZA.SysDiskItems.FolderID p_objFolderID)
		{
			TORTEZA.SysDiskItems.Folder retFolder = null;

			try
			{
				retFolder = m_VMReader.GetFolder(p_objFolderID);
			}
			catch(Exception x)
			{
				m_objLogFile.LogError("VMDrive","GetFolder",x);
			}

			return retFolder;
		}
		#endregion
	}
}
