/*
 * Carries a type code, length, name length and offset, a VCN and a record ID as plain fields;
 * nothing here fills them.
 */
using System.Runtime.CompilerServices;

namespace TORTEZA.VMReader
{
	class ATTRIB_LIST_ENTRY
	{
		internal uint dwType;
		internal ushort wLen;
		internal byte bytNameLen;
		internal byte bytOffSetToName;

		internal ulong ulVCN;
		internal uint uiUniqueRecID;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ATTRIB_LIST_ENTRY()
		{
		}
	}
}
