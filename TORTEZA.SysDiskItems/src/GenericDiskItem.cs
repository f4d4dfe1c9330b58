/*
 * Holds the state shared by files and folders as public fields, and answers attribute questions by
 * testing bits in m_dwAttributes. DiskItemType values are the integers written as the item-type
 * component of ID strings.
 */
using System;
using System.Collections;

namespace TORTEZA.SysDiskItems
{
	public enum DiskItemType:int{
		File	= 0,//0x00
		Folder	= 1,//0x01
		Drive	= 2,//0x02
	}
	[Serializable]
	public abstract class GenericDiskItem : IDisposable
	{
		#region Fields (17) 

		public ArrayList m_arrFileAttributes;
		public bool m_bIsDeleted;
		public bool m_bIsFolder;
		public System.DateTime m_created;
		public uint m_dwAttributes;
		public string m_Extension;
		public string m_FullPath;
		public System.DateTime m_lastaccessed;
		public string m_Location;
		public string m_LongName;
		public long m_lSize;
		public long m_lSizeOnDisk;
		public System.DateTime m_modified;
		public string m_Name;
		public DiskItemType m_objDiskItemType;
		public GenericID m_objGenericID;

		#endregion Fields 

		#region Constructors (1) 

		protected GenericDiskItem()
		{
			m_created = DateTime.MinValue;
			m_lastaccessed = DateTime.MinValue;
			m_modified = DateTime.MinValue;
		}

		#endregion Constructors 

		#region Methods (4) 

		// Public Methods (2) 

		public bool CheckAttribute(uint AttributeToCheck)
		{
			// True only if every bit of the argument is set: with attributes 0x21 (ReadOnly and
			// Archive), 0x01 gives true but 0x03 gives false because Hidden (0x02) is clear; an
			// argument of 0 is always true.
			return (((AttributeToCheck & this.m_dwAttributes) == AttributeToCheck));
		}
		
		/// <summary>
		/// Has an empty body, so disposing releases nothing and leaves the object usable.
		/// </summary>
		public void Dispose()
		{
		}

		// Public Abstract Methods (1) 

		public abstract bool Clone(object source);
		// Public Methods (2) 


		public bool isCompressed()
		{
			
			return CheckAttribute((uint)System.IO.FileAttributes.Compressed);
		}


		//////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// check if file or folder is hidden
		/// </summary>
		/// <returns>true if attribute is
		/// FileAttributes.Hidden else false</returns>
		public bool isHidden()
		{
			
			return CheckAttribute((uint)System.IO.FileAttributes.Hidden);
		}


		public bool isReadOnly()
		{
			
			return CheckAttribute((uint)System.IO.FileAttributes.ReadOnly);
		}


		#endregion Methods 


	}
}
