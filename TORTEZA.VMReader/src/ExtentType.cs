using System;

namespace TORTEZA.VMReader
{
	/// <summary>
	/// FLAT is the zero value, so an unset field reads FLAT.
	/// </summary>
	internal enum ExtentType
	{
		FLAT,
		SPARSE
	}
}
