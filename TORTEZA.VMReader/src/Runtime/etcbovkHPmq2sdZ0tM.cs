using System;

namespace TORTEZA.VMReader.Runtime
{
	internal class RuntimeInit
	{
		private static bool s_initialized;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public RuntimeInit()
		{
		}
	}
}

namespace TORTEZA.VMReader
{
	[System.Serializable]
	internal class LeafNodeDictionary<TKey, TValue>
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static LeafNodeDictionary()
		{
			Runtime.RuntimeInit.Initialize();
			LeafNodeDictionary<TKey, TValue>.m_objLogFile = log4net.LogManager.GetLogger("LeafNodeDictionary");
			LeafNodeDictionary<TKey, TValue>.MAX_LIMIT = 20000000;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public LeafNodeDictionary()
		{
			Runtime.RuntimeInit.Initialize();
			this.m_iBufDictSize = 3000;
			this.m_iTotalCount = 0;
			if (VMReaderManager.g_iDictArrSize > 0)
			{
				LeafNodeDictionary<TKey, TValue>.g_iNoOfDicts = VMReaderManager.g_iDictArrSize;
			}
			else
			{
				LeafNodeDictionary<TKey, TValue>.g_iNoOfDicts = 5;
			}
			this.m_DictArrList = new System.Collections.Generic.Dictionary<TKey, TValue>[LeafNodeDictionary<TKey, TValue>.g_iNoOfDicts];
			this.m_DictArrList[0] = new System.Collections.Generic.Dictionary<TKey, TValue>();
			this.m_SysIEnum = new PrinoVexDictEnum<TKey, TValue>(this.m_DictArrList);
			if (this.lockObject == null)
			{
				this.lockObject = new object();
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Add(TKey key, TValue value)
		{
			try
			{
				object obj;
				System.Threading.Monitor.Enter(obj = this.lockObject);
				try
				{
					if (this.m_DictArrList[this.m_iCount].Count < LeafNodeDictionary<TKey, TValue>.MAX_LIMIT)
					{
						this.m_DictArrList[this.m_iCount].Add(key, value);
					}
					else
					{
						LeafNodeDictionary<TKey, TValue>.m_objLogFile.Info(this.m_iCount.ToString() + " Dictionary full..!!");
						this.m_iCount++;
						if (this.m_DictArrList[this.m_iCount] == null)
						{
							this.m_DictArrList[this.m_iCount] = new System.Collections.Generic.Dictionary<TKey, TValue>();
						}
						this.m_DictArrList[this.m_iCount].Add(key, value);
					}
					this.m_iTotalCount++;
				}
				finally
				{
					System.Threading.Monitor.Exit(obj);
				}
			}
			catch (System.Exception exception)
			{
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.Message);
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.StackTrace);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Clear()
		{
			try
			{
				this.m_SysIEnum.Clear();
				this.m_iTotalCount = 0;
			}
			catch (System.Exception exception)
			{
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.Message);
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.StackTrace);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool ContainsKey(TKey key)
		{
			TValue arg = default(TValue);
			bool result = false;
			try
			{
				result = this.TryGetValue(key, out arg);
			}
			catch (System.Exception exception)
			{
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.Message);
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.StackTrace);
				return false;
			}
			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void DeSerialize(ref System.IO.FileStream p_fileStream, ref System.Runtime.Serialization.Formatters.Binary.BinaryFormatter p_binForm)
		{
			try
			{
				this.m_iTotalCount = 0;
				int num = (int)p_binForm.Deserialize(p_fileStream);
				System.Collections.Generic.Dictionary<TKey, TValue> dictionary = new System.Collections.Generic.Dictionary<TKey, TValue>();
				for (int i = 0; i < num; i++)
				{
					dictionary = (System.Collections.Generic.Dictionary<TKey, TValue>)p_binForm.Deserialize(p_fileStream);
					foreach (System.Collections.Generic.KeyValuePair<TKey, TValue> keyValuePair in dictionary)
					{
						if (this.m_DictArrList[this.m_iCount].Count < LeafNodeDictionary<TKey, TValue>.MAX_LIMIT)
						{
							this.m_DictArrList[this.m_iCount].Add(keyValuePair.Key, keyValuePair.Value);
						}
						else
						{
							this.m_iCount++;
							if (this.m_DictArrList[this.m_iCount] == null)
							{
								this.m_DictArrList[this.m_iCount] = new System.Collections.Generic.Dictionary<TKey, TValue>();
							}
							this.m_DictArrList[this.m_iCount].Add(keyValuePair.Key, keyValuePair.Value);
						}
						this.m_iTotalCount++;
					}
					dictionary.Clear();
				}
			}
			catch (System.Exception exception)
			{
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.Message);
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.StackTrace);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public PrinoVexDictEnum<TKey, TValue> GetEnumerator()
		{
			if (this.m_SysIEnum != null)
			{
				this.m_SysIEnum.Reset();
			}
			return this.m_SysIEnum;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool Remove(TKey key)
		{
			bool result = false;
			try
			{
				result = this.m_SysIEnum.Remove(key);
				if (result && this.m_iTotalCount > 0)
				{
					this.m_iTotalCount--;
				}
			}
			catch (System.Exception exception)
			{
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.Message);
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.StackTrace);
				return false;
			}
			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Serialize(ref System.IO.FileStream p_fileStream, ref System.Runtime.Serialization.Formatters.Binary.BinaryFormatter p_binForm)
		{
			try
			{
				System.Collections.Generic.Dictionary<TKey, TValue> dictionary = new System.Collections.Generic.Dictionary<TKey, TValue>();
				int num = this.m_iTotalCount % this.m_iBufDictSize;
				int num2 = 0;
				if (num == 0)
				{
					num2 = this.m_iTotalCount / this.m_iBufDictSize;
				}
				else
				{
					num2 = this.m_iTotalCount / this.m_iBufDictSize + 1;
				}
				p_binForm.Serialize(p_fileStream, num2);
				this.m_SysIEnum.Reset();
				while (this.m_SysIEnum.MoveNext())
				{
					dictionary.Add(this.m_SysIEnum.m_CurrentElement.Key, this.m_SysIEnum.m_CurrentElement.Value);
					if (dictionary.Count == this.m_iBufDictSize)
					{
						p_binForm.Serialize(p_fileStream, dictionary);
						dictionary.Clear();
					}
				}
				if (dictionary.Count > 0)
				{
					p_binForm.Serialize(p_fileStream, dictionary);
					dictionary.Clear();
				}
			}
			catch (System.Exception exception)
			{
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.Message);
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.StackTrace);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool TryGetValue(TKey key, out TValue value)
		{
			bool flag = false;
			value = default(TValue);
			try
			{
				object obj;
				System.Threading.Monitor.Enter(obj = this.lockObject);
				try
				{
					for (int i = 0; i < LeafNodeDictionary<TKey, TValue>.g_iNoOfDicts; i++)
					{
						if (this.m_DictArrList[i] == null)
						{
							return flag;
						}
						if (this.m_DictArrList[i].Count > 0)
						{
							flag = this.m_DictArrList[i].TryGetValue(key, out value);
							if (flag)
							{
								return flag;
							}
						}
					}
					return flag;
				}
				finally
				{
					System.Threading.Monitor.Exit(obj);
				}
			}
			catch (System.Exception exception)
			{
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.Message);
				LeafNodeDictionary<TKey, TValue>.m_objLogFile.Debug(exception.StackTrace);
				return false;
			}
		}

		public int Count
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				return this.m_iTotalCount;
			}
		}

		public TValue this[TKey key]
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				TValue result = default(TValue);
				this.TryGetValue(key, out result);
				return result;
			}
		}

		internal static int g_iNoOfDicts;

		private object lockObject;

		internal System.Collections.Generic.Dictionary<TKey, TValue>[] m_DictArrList;

		private int m_iBufDictSize;

		private int m_iCount;

		internal int m_iTotalCount;

		private static log4net.ILog m_objLogFile;

		private PrinoVexDictEnum<TKey, TValue> m_SysIEnum;

		private static int MAX_LIMIT;
	}
}

namespace TORTEZA.VMReader.Runtime
{
	internal partial class AssemblyResolver
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void Register()
		{
			if (!AssemblyResolver.s_registered)
			{
				AssemblyResolver.s_registered = true;
				System.AppDomain currentDomain = System.AppDomain.CurrentDomain;
				currentDomain.AssemblyResolve += new System.ResolveEventHandler(AssemblyResolver.eNGOqtEMfs);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public AssemblyResolver()
		{
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string GetShortName(string o)
		{
			string text = o.Trim();
			int num = text.IndexOf(',');
			if (num >= 0)
			{
				text = text.Substring(0, num);
			}
			return text;
		}

		private static bool s_registered = false;

		private static System.Collections.Hashtable s_assemblies = new System.Collections.Hashtable();
	}
}

namespace TORTEZA.VMReader
{
	internal enum ATTRIBUTES
	{
		STANDARD_INFO = 16,
		ATTR_LIST = 32,
		FILE_NAME = 48,
		DATA = 128
	}
}

namespace TORTEZA.VMReader
{
	internal struct ATTR_STAND_INFO
	{
		public long n64Create;

		public long n64Modify;

		public long n64Modfil;

		public long n64Access;

		public uint dwAttributes;
	}
}

namespace TORTEZA.VMReader
{
	internal enum Access
	{
		RW,
		RDONLY,
		NOACCESS
	}
}

namespace TORTEZA.VMReader
{
	internal enum ExtentType
	{
		FLAT,
		SPARSE
	}
}

namespace TORTEZA.VMReader
{
	internal struct FILE_HEADER
	{
		internal uint uiSign;

		internal ushort usUpdateSeqOff;

		internal ushort usUpdateSeqSz;

		internal ulong ulLogFileSeqNo;

		internal ushort usSeqReuseCnt;

		internal ushort usHardlinkCnt;

		internal ushort usFirstAttribOff;

		internal ushort usFlags;

		internal uint uiRealFileRecSz;

		internal uint uiAllocatedRecSz;

		internal ulong ulBaseRecord;

		internal uint uinextAttribID;

		internal uint uiUniqueRecID;

		internal ushort usUpdateSeqNo;
	}
}

namespace TORTEZA.VMReader
{
	internal enum FileSys
	{
		NONE,
		NTFS,
		EXT3
	}
}

namespace TORTEZA.VMReader
{
	[System.Serializable]
	public struct GrainTableEntry
	{
		internal short extentIndex;

		public long EntryFileOffset;

		public SectorType valueAtEntry;
	}
}

namespace TORTEZA.VMReader
{
	public struct NTFS_ATTRIBUTE
	{
		public uint dwType;

		public uint dwFullLength;

		public byte uchNonResFlag;

		public byte uchNameLength;

		public ushort wNameOffset;

		public ushort wFlags;

		public ushort wID;
	}
}

namespace TORTEZA.VMReader
{
	internal struct PartitionInfo
	{
		internal byte BootIndicator;

		internal byte StartHead;

		internal byte StartSector;

		internal byte StartCylinder;

		internal byte driveType;

		internal SectorType PartStartOff;

		internal SectorType PartSize;
	}
}

namespace TORTEZA.VMReader
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	public struct RESIDENT
	{
		public uint dwLength;

		public ushort wAttrOffset;

		public byte uchIndexedTag;

		public byte uchPadding;
	}
}

namespace TORTEZA.VMReader
{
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
				var itemByID = this.GetItemByID(((TORTEZA.SysDiskItems.DriveID)p_objFileID).m_DriveIndexOrID, p_objFileID.m_FileIndexOrID);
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
				var itemByID = this.GetItemByID(((TORTEZA.SysDiskItems.DriveID)p_objFolderID).m_DriveIndexOrID, p_objFolderID.m_FolderIndexOrID);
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
				byte[] array = null;
				var vmdrive = this.InitDriveVars(ref partInfo);
				vmdrive.m_lPartGPos = (long)partInfo.PartStartOff.SectToBytes;
				if (!this.getBuffer(vmdrive.m_lPartGPos, 512, out array))
				{
					return result;
				}
				var input = new System.IO.MemoryStream(array);
				var reader = new System.IO.BinaryReader(input);
				var flag = false;
				if (partInfo.driveType == 7)
				{
					flag = this.SetDriveID(vmdrive, flag);
					input.Position = 11L;
					vmdrive.BytesPerSector = reader.ReadInt16();
					vmdrive.SectorsPerCluster = reader.ReadByte();
					input.Position = 48L;
					vmdrive.m_lMFTClusterNo = reader.ReadInt64();
					this.raiseDriveFoundEvent(vmdrive);
					this.m_dictAllDrives.Add(vmdrive.driveID.m_DriveIndexOrID, vmdrive);
					this.readNTFSPartition(vmdrive);
				}
				if (!flag)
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
				byte[] array;
				if (this.getBuffer(0L, 512, out array))
				{
					result = this.readMBR(array);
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

namespace TORTEZA.VMReader
{
	[System.Serializable]
	public struct VMExtent
	{
		internal Access extAccess;

		internal SectorType Size;

		internal ExtentType extType;

		public string FileName;

		internal long Offset;
	}
}

namespace TORTEZA.VMReader
{
	internal enum VMDKType
	{
		None,
		twoGbMaxExtentSparse,
		twoGbMaxExtentFlat,
		monolithicFlat,
		monoithicSparse
	}
}
