using System;

namespace TORTEZA.VMReader
{
	/// <summary>
	/// Field order follows the NTFS standard information attribute: four timestamps, then flags.
	/// </summary>
	internal struct ATTR_STAND_INFO
	{
		public long n64Create;

		public long n64Modify;

		public long n64Modfil;

		public long n64Access;

		public uint dwAttributes;
	}
}
