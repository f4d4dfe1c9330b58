using System;

namespace TORTEZA.VMReader.Runtime
{
	internal partial class AssemblyResolver
	{
		/// <summary>
		/// Answers an AssemblyResolve request with the assembly held in s_assemblies under its short name.
		/// </summary>
		private static System.Reflection.Assembly eNGOqtEMfs(object sender, System.ResolveEventArgs args)
		{
			return (System.Reflection.Assembly)AssemblyResolver.s_assemblies[AssemblyResolver.GetShortName(args.Name)];
		}
	}
}
