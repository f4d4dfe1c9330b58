/*
 * Abstract file on a drive, holding its SysFileID, names, extension, times and sizes, with reading
 * its bytes left to subclasses through Read. The SysFileID is also stored as the base's generic
 * ID. Unlike Folder, Size and SizeOnDisk are settable here, so Clone copies everything through the
 * properties.
 */
using System;
using System.Collections;


namespace TORTEZA.SysDiskItems
{
	[Serializable]
	public abstract class SysFile : GenericDiskItem
	{
		#region Fields (1) 

		public SysFileID m_objFileID;

		#endregion Fields 

		#region Constructors (1) 

		public SysFile()
		{
			// m_objGenericID and m_objFileID refer to one SysFileID; replacing only one of them
			// later leaves them pointing at different IDs.
			m_objFileID			= new SysFileID();
			m_objGenericID		= m_objFileID;
			
			m_Name              = String.Empty;
			m_LongName          = String.Empty;
			m_Extension             = String.Empty;
			
			m_arrFileAttributes = new ArrayList();
			m_created           = System.DateTime.MinValue;
			m_modified          = System.DateTime.MinValue;
			m_lastaccessed           = System.DateTime.MinValue;
			m_dwAttributes      = 0;
		}

		#endregion Constructors 

		#region Properties (8) 

		public System.DateTime Created
		{
			get{ return this.m_created;}
			set{this.m_created = value;}
		}
		
		public string Extension
		{
			get	{ return this.m_Extension;}
			set	{ this.m_Extension = value;}
		
		}
		
		public string FileName
		{
			get	{ return this.m_Name;}
			set	{ this.m_Name = value;}
		
		}

		public string FileNameLong
		{
			get	{ return this.m_LongName;}
			set	{ this.m_LongName = value;}
		
		}
		
		public string FullPath
		{
			get	{ return this.m_FullPath;}
			set	{ this.m_FullPath = value;}
		
		}
		public System.DateTime LastAccess
		{
			get{ return this.m_lastaccessed;}
			set{this.m_lastaccessed = value;}
		}

		public string Location
		{
			get{return this.m_Location;}
			set{this.m_Location = value;}
		}

		public System.DateTime Modified
		{
			get{ return this.m_modified;}
			set{this.m_modified = value;}
		}

		public long Size
		{
			get{ return this.m_lSize;}
			set{this.m_lSize = value;}
		}

		public long SizeOnDisk
		{
			get{ return this.m_lSizeOnDisk;}
			set{this.m_lSizeOnDisk = value;}
		}

		#endregion Properties 

		#region Methods (2) 

		// Public Methods (2) 

		public override bool Clone(object source)
		{
			bool bResult=false;
			try
			{
				// A null source returns false; any object that is not a SysFile throws
				// InvalidCastException at the cast.
				if (source == null)
				{
					return false;
				}
				SysFile objFile = (SysFile)source;
				// Only names, extension, sizes and times are copied; the ID, full path, location,
				// attributes and flags stay as they were on this object.
				this.FileName = objFile.FileName;
				this.FileNameLong = objFile.FileNameLong;
				this.Extension = objFile.Extension;
				this.Size = objFile.Size;
				this.SizeOnDisk = objFile.SizeOnDisk;
				this.Created = objFile.Created;
				this.Modified = objFile.Modified;
				this.LastAccess = objFile.LastAccess;
				bResult=true;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return bResult;
		}
		/// <summary>
		/// Inside an override the Size parameter hides the Size property, so this.Size is needed to
		/// reach the property.
		/// </summary>
		public abstract byte[] Read(long Offset, int Size);

		#endregion Methods 
	}
}
