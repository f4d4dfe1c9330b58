/*
 * Bundles what a read needs: whether data is resident and its offset in the record, or the run
 * start offsets and allocated clusters, plus a byte offset, size and file ID.
 */
using TORTEZA.SysDiskItems;
using System.Collections;
using System.Runtime.CompilerServices;


namespace TORTEZA.VMReader
{
	[System.Serializable]
	public class ReadParams
	{
		internal bool IsResident;
		internal int m_iResidentDtOff;
		internal long lOffset;
		internal ArrayList m_arrStartOffsets;
		internal ArrayList m_arrAllocClusters;
		internal int Size;
		internal SysFileID sysFileID;

		/// <summary>
		/// Parameter order differs from field order: offset comes before size, and the resident
		/// data offset after it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ReadParams(bool p_isResident, long p_lOffset, int p_Size, int p_iResidentDtOff, ArrayList p_arrStartOffsets, ArrayList p_arrAllocClusters, TORTEZA.SysDiskItems.SysFileID p_sysfileID) 
		{
			IsResident = p_isResident;
			m_iResidentDtOff = p_iResidentDtOff;
			m_arrStartOffsets = p_arrStartOffsets;
			m_arrAllocClusters = p_arrAllocClusters;
			lOffset = p_lOffset;
			Size = p_Size;
			sysFileID = p_sysfileID;
		}
	}
}
