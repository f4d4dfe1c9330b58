using System;

namespace TORTEZA.SysDiskItems
{
	/// <summary>
	/// Values are partition type codes and are written as integers into drive identifier strings.
	/// </summary>
	[Serializable]
	public enum PartType:int
	{
		FAT12		= 0x01, 
		FAT16		= 0x04, // less than 65536 sectors
		FAT16B		= 0x06, // …fat16 is larger than 65535 sectors;
		FAT16X		= 0x0E,  // fdisk.exe adds “X”
		FAT32		= 0x0B, 
		FAT32X		= 0x0C, // fdisk.exe adds “X”
		NTFS		= 0x07, 
	}

	/// <summary>
	/// Holds no members.
	/// </summary>
	[Serializable]
	public class Constants
	{
		public Constants()
		{
		}
	}
}
