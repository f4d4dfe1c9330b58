/*
 * Carries what the factory learns about a disk: the folder path given at construction, the raw
 * extent lines and sparse header filled while probing, and the parsed createType.
 */
using System.Collections;
using System.Runtime.CompilerServices;

namespace TORTEZA.VMReader
{
	class DiskInfoParams
	{
		internal string m_VMFolderPath;
		internal ArrayList m_arrExtentInfo;
		internal SparseExtentHeader m_SparseHeader;
		internal string createType;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal DiskInfoParams(string p_VMFolderPath)
		{
			m_VMFolderPath = p_VMFolderPath;
			m_arrExtentInfo = new ArrayList();
			m_SparseHeader = new SparseExtentHeader();
			createType = string.Empty;
		}
	}
}
