/*
 * Identifies a drive by reader ID, hard-disk index, drive index and partition type, and converts
 * that identity to and from a ';'-separated string. StringToID reads the reader ID itself and
 * hands the next four components to InitObject, which FolderID and SysFileID reuse to parse the
 * same prefix of their longer strings. For reader "R1", disk "0", drive "2" and NTFS the string is
 * "R1;2;0;2;7;", where 2 is DiskItemType.Drive.
 */
using System;
using System.Reflection;
using System.Text;

namespace TORTEZA.SysDiskItems
{
	[Serializable]
	public class DriveID : GenericID
	{
		#region Fields (2) 

		public string m_DriveIndexOrID;

		public PartType m_objDriveType;

		#endregion Fields 

		#region Constructors (2) 

		public DriveID()
		{
			m_ReaderID			= String.Empty;
			m_objDiskItemType	= DiskItemType.Drive;
			m_HDIndexOrID		= String.Empty;
			m_DriveIndexOrID	= String.Empty;
			m_objDriveType		= PartType.NTFS;
		}

		public DriveID(string p_objReaderID,string p_HDIndexOrID, string p_DriveIndexOrID, PartType p_objDriveType)
		{
			m_ReaderID			= p_objReaderID;
			m_objDiskItemType	= DiskItemType.Drive;
			m_HDIndexOrID		= p_HDIndexOrID;
			m_DriveIndexOrID	= p_DriveIndexOrID;
			m_objDriveType		= p_objDriveType;
		}

		#endregion Constructors 

		#region Methods (3) 

		/// <summary>
		/// The trailing separator lets FolderID and SysFileID append their own field directly, and
		/// makes Split return one extra empty element at the end that no parser reads.
		/// </summary>
		public string IDToString()
		{
			StringBuilder objStringToReturn = new StringBuilder();
			try
			{
				objStringToReturn.Append(m_ReaderID);
				objStringToReturn.Append(GenericID.SEP);
				objStringToReturn.Append((int)m_objDiskItemType);
				objStringToReturn.Append(GenericID.SEP);
				objStringToReturn.Append(m_HDIndexOrID);
				objStringToReturn.Append(GenericID.SEP);
				objStringToReturn.Append(m_DriveIndexOrID);
				objStringToReturn.Append(GenericID.SEP);
				objStringToReturn.Append((int)m_objDriveType);
				objStringToReturn.Append(GenericID.SEP);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return objStringToReturn.ToString();
		}

		/// <summary>
		/// Fills objDriveId, not this, from four components starting at index, and leaves index
		/// just past them so the caller can keep reading; if either array is null nothing is read
		/// and index is unchanged.
		/// </summary>
		public void InitObject(ref DriveID objDriveId,
			string[]			IdComponents,
			MemberInfo[]		members,
			ref int				index)
		{
			if(IdComponents != null && members != null)
			{
				// int.Parse throws FormatException on a non-numeric type component, and
				// IndexOutOfRangeException arises if fewer than four components remain.
				objDriveId.m_objDiskItemType	= (DiskItemType)int.Parse(IdComponents[index++]);
				objDriveId.m_HDIndexOrID		= IdComponents[index++];
				objDriveId.m_DriveIndexOrID		= IdComponents[index++];
				objDriveId.m_objDriveType		= (PartType)int.Parse(IdComponents[index++]);
			}
		}

		/// <summary>
		/// Reads the reader ID, then the four drive fields, in the order IDToString writes them.
		/// </summary>
		public DriveID StringToID(string p_strID)
		{
			DriveID objDriveId = new DriveID();
			try
			{
				string[] IdComponents = p_strID.Split(GenericID.SEP.ToCharArray());
				MemberInfo[] members = objDriveId.GetType().GetMembers();
				int index            = 0;
				objDriveId.m_ReaderID = IdComponents[index++];
				this.InitObject(ref objDriveId, IdComponents, members, ref index);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			
			return objDriveId;
		}

		#endregion Methods 
	}
}
