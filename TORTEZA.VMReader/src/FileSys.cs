using System;

namespace TORTEZA.VMReader
{
	/// <summary>
	/// NONE is the zero value, so an unset field reads NONE.
	/// </summary>
	internal enum FileSys
	{
		NONE,
		NTFS,
		EXT3
	}
}
