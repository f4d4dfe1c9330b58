using System;

namespace TORTEZA.VMReader
{
	/// <summary>
	/// Values follow member order, from None = 0 to monoithicSparse = 4. None is the default for a
	/// reader whose type was never set.
	/// </summary>
	internal enum VMDKType
	{
		None,
		twoGbMaxExtentSparse,
		twoGbMaxExtentFlat,
		monolithicFlat,
		monoithicSparse
	}
}
