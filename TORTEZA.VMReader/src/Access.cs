using System;

namespace TORTEZA.VMReader
{
	/// <summary>
	/// RW is the zero value, so an unset field reads RW.
	/// </summary>
	internal enum Access
	{
		RW,
		RDONLY,
		NOACCESS
	}
}
