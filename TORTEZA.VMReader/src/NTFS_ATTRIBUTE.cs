using System;

namespace TORTEZA.VMReader
{
	/// <summary>
	/// Fields follow an NTFS attribute header. Unlike RESIDENT, no explicit packing is set.
	/// </summary>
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
