/*
 * Holds sparse-extent header values in the order VMReaderFactory.getVMDiskType reads them;
 * sector-based fields keep only 32-bit counts, since the factory truncates the 64-bit values it
 * reads.
 */
using System.Runtime.CompilerServices;

namespace TORTEZA.VMReader
{
	class SparseExtentHeader
	{
		internal uint magicNumber;
		internal uint Version;
		internal uint flags;
		internal SectorType capacity;
		internal SectorType grainSize;
		internal SectorType descriptorOffset;
		internal SectorType descriptorSize;
		internal uint numGTEPerGT;
		internal SectorType rgdOffset;
		internal SectorType gdOffset;
		internal SectorType overHead;
		internal byte uncleanShutdown;

		/// <summary>
		/// These four are read with BinaryReader.ReadChar, so each takes as many bytes as the
		/// reader's default UTF-8 encoding needs.
		/// </summary>
		internal char singleEndLineChar;	// '\n'
		internal char nonEndLineChar;		// ' '
		internal char doubleEndLineChar1;	// '\r'
		internal char doubleEndLineChar2;	// '\n'

		internal ushort compressAlgorithm;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SparseExtentHeader()
		{
		}
	}
}
