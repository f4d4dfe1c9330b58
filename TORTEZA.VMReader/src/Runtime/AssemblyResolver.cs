using System;

namespace TORTEZA.VMReader.Runtime
{
	internal class AssemblyResolver
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void Register()
		{
			// Only the first call attaches the handler, so a request is not answered twice.
			if (!AssemblyResolver.s_registered)
			{
				AssemblyResolver.s_registered = true;
				System.AppDomain currentDomain = System.AppDomain.CurrentDomain;
				currentDomain.AssemblyResolve += new System.ResolveEventHandler(AssemblyResolver.OnAssemblyResolve);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public AssemblyResolver()
		{
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static string GetShortName(string o)
		{
			string text = o.Trim();
			int num = text.IndexOf(',');
			if (num >= 0)
			{
				text = text.Substring(0, num);
			}
			return text;
		}

		/// <summary>
		/// Answers an AssemblyResolve request with the assembly held in s_assemblies under its short name.
		/// </summary>
		private static System.Reflection.Assembly OnAssemblyResolve(object sender, System.ResolveEventArgs args)
		{
			// The Hashtable indexer gives null for an unknown name, and a null result tells the
			// runtime this handler did not resolve it.
			return (System.Reflection.Assembly)AssemblyResolver.s_assemblies[AssemblyResolver.GetShortName(args.Name)];
		}

		private static bool s_registered = false;

		private static System.Collections.Hashtable s_assemblies = new System.Collections.Hashtable();
	}
}
