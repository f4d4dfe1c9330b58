/*
 * Represents a folder as a disk item, holding its FolderID, names, extension, times, sizes and the
 * ArrayLists m_arrFiles and m_arrSubFolders. The FolderID is also stored as the base's generic ID,
 * so both fields name one object. Size and SizeOnDisk have no setters; here they change only
 * through Clone, which copies descriptive values from another Folder.
 */
using System;
using System.Collections;

namespace TORTEZA.SysDiskItems
{
	[Serializable]
	public class Folder:GenericDiskItem
	{
		#region Fields (2) 

		public FolderID m_objFolderID;

		public System.Collections.ArrayList m_arrFiles;

		public System.Collections.ArrayList m_arrSubFolders;

		#endregion Fields 

		#region Constructors (1) 

		public Folder()
		{
			// Both ID fields point at one FolderID object; assigning a new ID to only one of them
			// later breaks that link.
			m_objFolderID			= new FolderID();
			m_objGenericID			= m_objFolderID;
			
			m_Name					= String.Empty;
			m_LongName				= String.Empty;
			m_Extension				= String.Empty;
			
			// m_arrFiles and m_arrSubFolders are not created here and stay null until assigned.
			m_arrFileAttributes		= new ArrayList();
			m_created				= System.DateTime.MinValue;
			m_modified				= System.DateTime.MinValue;
			m_lastaccessed			= System.DateTime.MinValue;
			m_dwAttributes			= 0;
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
		
		public string FolderName
		{
			get	{ return this.m_Name;}
			set	{ this.m_Name = value;}
		
		}


		public string FolderNameLong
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
		}

		public long SizeOnDisk
		{
			get{ return this.m_lSizeOnDisk;}
		}

		#endregion Properties 

		#region Methods (1) 

		// Public Methods (1) 

		public override bool Clone(object source)
		{
			bool bResult=false;
			try
			{
				// A null source returns false; a source that is not a Folder throws
				// InvalidCastException at the cast below.
				if (source == null)
				{
					return false;
				}
				Folder objFolder = (Folder)source;
				this.FolderName = objFolder.FolderName;
				this.FolderNameLong = objFolder.FolderNameLong;
				this.Extension = objFolder.Extension;
				// Sizes go straight to the fields because Size and SizeOnDisk are read-only; the
				// ID, path, location, attributes and child lists are not copied.
				this.m_lSize = objFolder.Size;
				this.m_lSizeOnDisk = objFolder.SizeOnDisk;
				this.Created = objFolder.Created;
				this.Modified = objFolder.Modified;
				this.LastAccess = objFolder.LastAccess;
				bResult=true;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return bResult;
		}

		#endregion Methods 
	}
}
