using System;

namespace TORTEZA.VMReader
{
	[System.Serializable]
	public struct GrainTableEntry
	{
		internal short extentIndex;

		/// <summary>
		/// Byte position of the entry itself in the extent file.
		/// </summary>
		public long EntryFileOffset;

		/// <summary>
		/// Grain start in sectors; zero marks a grain never written.
		/// </summary>
		public SectorType valueAtEntry;
	}
}
