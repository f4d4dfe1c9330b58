/*
 * Holds a 32-bit sector count and converts it to bytes at 512 per sector.
 */
using System.Runtime.CompilerServices;

namespace TORTEZA.VMReader
{
	[System.Serializable]
	public struct SectorType
	{
		internal uint Sectors;

		public long SectToBytes
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Multiplying as ulong avoids uint overflow: 8388608 sectors gives 4294967296
				// bytes.
				return (long)(Sectors * 512UL);//512 Bytes is one sector's length.
			}
		}
	}
}
