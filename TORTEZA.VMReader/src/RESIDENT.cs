using System;

namespace TORTEZA.VMReader
{
	/// <summary>
	/// Pack = 1 lays the fields out with no gaps: 4 + 2 + 1 + 1 = 8 bytes.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	public struct RESIDENT
	{
		public uint dwLength;

		public ushort wAttrOffset;

		public byte uchIndexedTag;

		public byte uchPadding;
	}
}
