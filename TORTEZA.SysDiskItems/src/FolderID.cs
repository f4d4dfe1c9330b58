/*
 * Identifies a folder by extending a drive's ID with a folder index and a reference to the parent
 * DriveID. Its string is the DriveID string followed by the folder index and ';', e.g.
 * "R1;2;0;2;7;5;" for folder "5"; the item-type component is the Drive value set by the DriveID
 * constructor.
 */
using System;
using System.Reflection;
using System.Text;

namespace TORTEZA.SysDiskItems
{
	[Serializable]
	public class FolderID : DriveID
	{
		#region Fields (2) 

		public string m_FolderIndexOrID;

		public DriveID m_objParentID;

		#endregion Fields 

		#region Constructors (2) 

		public FolderID()
		{
			m_objParentID = new DriveID();
			m_FolderIndexOrID = String.Empty;
		}

		/// <summary>
		/// Takes the reader ID, HD index, drive index and drive type from the parent, as
		/// IDToString writes them.
		/// </summary>
		public FolderID(DriveID p_objParentID, string p_FileIndexOrID)
		{
			m_ReaderID = p_objParentID.m_ReaderID;
			m_HDIndexOrID = p_objParentID.m_HDIndexOrID;
			m_DriveIndexOrID = p_objParentID.m_DriveIndexOrID;
			m_objDriveType = p_objParentID.m_objDriveType;
			// The parent is kept by reference, so later changes to it show through m_objParentID
			// but not in the four fields copied above.
			m_objParentID = p_objParentID;
			m_FolderIndexOrID = p_FileIndexOrID;
		}

		#endregion Constructors 

		#region Methods (2) 

		// Public Methods (2) 

		public string IDToString()
		{
			StringBuilder objStringToReturn = new StringBuilder();
			try
			{
				// This method hides rather than overrides DriveID.IDToString, so a call through a
				// DriveID reference yields the string without the folder index.
				objStringToReturn.Append(base.IDToString());
				objStringToReturn.Append(m_FolderIndexOrID);
				objStringToReturn.Append(GenericID.SEP);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return objStringToReturn.ToString();
		}

		public FolderID StringToID(string p_strID)
		{
			FolderID objStringToReturn = new FolderID();
			try
			{
				string[] IdComponents = p_strID.Split(GenericID.SEP.ToCharArray());
				MemberInfo[] members = objStringToReturn.GetType().GetMembers();
				DriveID objParentDriveIDFolder = objStringToReturn.m_objParentID;
				int index = 0;                
				objStringToReturn.m_ReaderID = IdComponents[index++];
				// The four drive components are parsed into the parent ID, not the result; only
				// m_DriveIndexOrID is copied back below, so the result's own m_HDIndexOrID and
				// m_objDriveType keep their defaults.
				objParentDriveIDFolder.InitObject(ref objParentDriveIDFolder, IdComponents, members, ref index);


				objStringToReturn.m_FolderIndexOrID = IdComponents[index++];

				objStringToReturn.m_DriveIndexOrID = objParentDriveIDFolder.m_DriveIndexOrID; 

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
