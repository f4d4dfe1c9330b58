using System;

namespace TORTEZA.VMReader
{
	/// <summary>
	/// Serializable because the extent list is written into saved scans and read back from them.
	/// </summary>
	[System.Serializable]
	public struct VMExtent
	{
		internal Access extAccess;

		internal SectorType Size;

		internal ExtentType extType;

		public string FileName;

		internal long Offset;
	}
}
