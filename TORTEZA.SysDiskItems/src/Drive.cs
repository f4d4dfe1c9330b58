/*
 * Abstract base describing one drive: names, disk number, letter, file-system type, size figures
 * and the DriveID that identifies it, all held as plain settable state. Subclasses supply the
 * lookups that turn a SysFileID or FolderID into a SysFile or Folder. The three sizes are stored
 * independently, and no setter checks that FreeSpace plus UsedSpace matches Capacity.
 */
using System;

namespace TORTEZA.SysDiskItems
{
	[Serializable]
	public abstract class Drive
	{
		#region Fields (10) 

		private string m_diskName;

		private string m_diskNo;

		private string m_DriveLetter;

		private string m_DriveName;

		private PartType m_FileSystem;

		private string m_Layout;

		// Sizing & Free space information

		private long m_lCapacity;

		private long m_lFreeSpace;

		private long m_lUsedSpace;

		// ID for rerieving proper information from archive registry

		public DriveID m_objDriveID;

		private string m_Type;

		#endregion Fields 

		#region Constructors (1) 

		/// <summary>
		/// Strings start empty and the file system defaults to NTFS; m_diskName, m_diskNo and
		/// m_objDriveID stay null until a caller sets them.
		/// </summary>
		protected Drive()
		{
			m_DriveLetter	= String.Empty;
			m_DriveName		= String.Empty;
			m_FileSystem	= PartType.NTFS;
			m_Layout		= String.Empty;
			m_Type			= String.Empty;
		}

		#endregion Constructors 

		#region Properties (9) 

		public long Capacity
		{
			get
			{
				return this.m_lCapacity;
			}

			set
			{
				this.m_lCapacity = value;
			}
		}

		public string DiskName
		{
			get{ return this.m_diskName;}
			set{this.m_diskName = value;}
		}

		public string DiskNo
		{
			get{ return this.m_diskNo;}
			set{this.m_diskNo = value;}
		}

		/// <summary>
		/// Reads and writes the public field m_objDriveID, so assigning either one changes what the
		/// other returns.
		/// </summary>
		public DriveID driveID
		{
			get{ return this.m_objDriveID;}
			set{this.m_objDriveID = value;}
		}
		
		public string DriveLetter
		{
			get{ return this.m_DriveLetter;}
			set{this.m_DriveLetter = value;}
		}

		public string DriveName
		{
			get{ return this.m_DriveName;}
			set{this.m_DriveName = value;}
		}

		public PartType FileSystem
		{
			get
			{
				return this.m_FileSystem;
			}
			set
			{
				this.m_FileSystem = value;
			}
		}

		public long FreeSpace
		{
			get
			{
				return this.m_lFreeSpace;
			}

			set
			{
				this.m_lFreeSpace = value;
			}
		}

		public long UsedSpace
		{
			get
			{
				return this.m_lUsedSpace;
			}

			set
			{
				this.m_lUsedSpace = value;
			}
		}

		#endregion Properties 

		#region Methods (4) 

		// Public Methods (4) 

		public abstract SysFile GetFile(SysFileID p_objFileID);

		/// <summary>
		/// The extra argument is typed object, so its meaning is left to the implementing subclass.
		/// </summary>
		public abstract SysFile GetFile(SysFileID p_objFileID,
			object p_objGetParams);

		public abstract Folder GetFolder(FolderID p_objFolderID);

		public abstract Folder GetFolder(FolderID p_objFolderID,
			object p_objGetParams);

		#endregion Methods 
	}
}
