/*
 * Identifies a file by extending a drive's ID with a file index and a reference to the parent
 * DriveID, mirroring FolderID with a file index in place of the folder index. Its string is the
 * DriveID string plus the file index and ';', so "R1;2;0;2;7;12;" names file "12".
 */
using System;
using System.Reflection;
using System.Text;


namespace TORTEZA.SysDiskItems
{
	[Serializable]
	public class SysFileID : DriveID
	{
		#region Fields (2) 
		public string m_FileIndexOrID;
		public DriveID m_objParentID;
		#endregion Fields 

		#region Constructors (2) 

		public SysFileID()
		{
			m_objParentID		= new DriveID();
			m_FileIndexOrID		= String.Empty;
		}

		/// <summary>
		/// Takes the reader ID, HD index, drive index and drive type from the parent, as
		/// IDToString writes them.
		/// </summary>
		public SysFileID(DriveID p_objParentID, string p_FileIndexOrID)
		{
			m_DriveIndexOrID	= p_objParentID.m_DriveIndexOrID;
			m_ReaderID			= p_objParentID.m_ReaderID;
			m_HDIndexOrID		= p_objParentID.m_HDIndexOrID;
			m_objDriveType		= p_objParentID.m_objDriveType;
			// Stored by reference: edits to the parent later appear in m_objParentID but not in
			// the drive fields copied above.
			m_objParentID		= p_objParentID;
			m_FileIndexOrID		= p_FileIndexOrID;
		}

		#endregion Constructors 

		#region Methods (2) 

		// Public Methods (2) 

		public string IDToString()
		{
			StringBuilder objStringToReturn = new StringBuilder();
			try
			{
				// Hides DriveID.IDToString rather than overriding it, so which version runs
				// depends on the reference's static type.
				objStringToReturn.Append(base.IDToString());
				objStringToReturn.Append(m_FileIndexOrID);
				objStringToReturn.Append(GenericID.SEP);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return objStringToReturn.ToString();
		}

		public SysFileID StringToID(string p_strID)
		{
			SysFileID objStringToReturn = new SysFileID();
			try
			{
				string[] IdComponents			= p_strID.Split(GenericID.SEP.ToCharArray());
				MemberInfo[] members			= objStringToReturn.GetType().GetMembers();
				DriveID objParentDriveIDFile	= objStringToReturn.m_objParentID;
				int index						= 0;
				objStringToReturn.m_ReaderID	 = IdComponents[index++];
				// Drive components land in m_objParentID; apart from m_DriveIndexOrID, copied back
				// below, the result's own drive fields stay at their defaults, an empty HD index
				// and NTFS.
				objParentDriveIDFile.InitObject(ref objParentDriveIDFile, IdComponents, members, ref index);

				objStringToReturn.m_FileIndexOrID		= IdComponents[index++];

				objStringToReturn.m_DriveIndexOrID		= objParentDriveIDFile.m_DriveIndexOrID; 

			}
			catch(Exception ex)
			{
				throw ex;
			}
			
			return objStringToReturn;
		}

		#endregion Methods 
	}
}
