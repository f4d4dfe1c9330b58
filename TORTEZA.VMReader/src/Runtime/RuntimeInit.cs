using System;

namespace TORTEZA.VMReader.Runtime
{
	/// <summary>
	/// Initialize has an empty body, so calls to it change no state.
	/// </summary>
	internal class RuntimeInit
	{
		private static bool s_initialized;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public RuntimeInit()
		{
		}
	}
}
