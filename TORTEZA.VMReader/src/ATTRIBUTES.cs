using System;

namespace TORTEZA.VMReader
{
	/// <summary>
	/// NTFS attribute type codes, as found in each attribute header.
	/// </summary>
	internal enum ATTRIBUTES
	{
		STANDARD_INFO = 16,
		ATTR_LIST = 32,
		FILE_NAME = 48,
		DATA = 128
	}
}
