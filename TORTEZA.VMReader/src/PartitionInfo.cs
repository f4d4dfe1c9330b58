using System;

namespace TORTEZA.VMReader
{
	/// <summary>
	/// One partition entry. Start and size are counted in 512-byte sectors.
	/// </summary>
	internal struct PartitionInfo
	{
		internal byte BootIndicator;

		internal byte StartHead;

		internal byte StartSector;

		internal byte StartCylinder;

		internal byte driveType;

		internal SectorType PartStartOff;

		internal SectorType PartSize;
	}
}
