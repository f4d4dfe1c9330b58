/*
 * Plain holder for a parent-directory reference, four timestamps, allocated and real sizes, flags,
 * and a file name kept both as raw bytes and as strings; nothing here fills it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TORTEZA.VMReader
{
	class ATTR_FILENAME
	{
		public uint dwMftParentDir;
		public ushort ParentReuseCnt;
		public long n64Create;
		public long n64Modify;
		public long n64Modfil;
		public long n64Access;

		public long n64Allocated;
		public ulong n64RealSize;

		public uint dwFlags;
		public uint dwEAsReparsTag;

		public byte chFileNameLength;
		public byte chFileNameType;
		
		/// <summary>
		/// The MarshalAs size applies only when marshalling; the constructor allocates no array, so
		/// both byte fields start null.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=512)]
		public byte[] wFilename;
		
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=512)]
		public byte[] wFilenameLong;

		public string FileName;
		public string FileNameLong;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ATTR_FILENAME()
		{
		}
	}
}
