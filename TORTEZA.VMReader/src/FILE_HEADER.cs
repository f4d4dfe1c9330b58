using System;

namespace TORTEZA.VMReader
{
	/// <summary>
	/// Fields follow the NTFS file record header in order; uiSign holds the record signature.
	/// </summary>
	internal struct FILE_HEADER
	{
		internal uint uiSign;

		internal ushort usUpdateSeqOff;

		internal ushort usUpdateSeqSz;

		internal ulong ulLogFileSeqNo;

		internal ushort usSeqReuseCnt;

		internal ushort usHardlinkCnt;

		internal ushort usFirstAttribOff;

		internal ushort usFlags;

		internal uint uiRealFileRecSz;

		internal uint uiAllocatedRecSz;

		internal ulong ulBaseRecord;

		internal uint uinextAttribID;

		internal uint uiUniqueRecID;

		internal ushort usUpdateSeqNo;
	}
}
