/*
 * Base for the ID classes, holding the reader ID, hard-disk index, item type and the ';' separator
 * used in their strings.
 */
using System;

namespace TORTEZA.SysDiskItems
{
	[Serializable]
	public abstract class GenericID
	{
		#region Fields (3) 

		public const string SEP = ";";
		public string m_HDIndexOrID;

		public DiskItemType	m_objDiskItemType;

		public string		m_ReaderID;

		#endregion Fields 
	}
}
