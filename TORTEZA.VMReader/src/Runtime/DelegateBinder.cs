using System;

namespace TORTEZA.VMReader.Runtime
{
	internal class DelegateBinder
	{
		internal static System.Reflection.Module s_module;

		internal delegate void ObjectCallback(object o);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void BindDelegates(int typemdt)
		{
			var type = s_module.ResolveType(0x2000000 + typemdt);
			foreach (var fieldInfo in type.GetFields())
			{
				var method = (System.Reflection.MethodInfo)s_module.ResolveMethod(fieldInfo.MetadataToken + 0x6000000);
				fieldInfo.SetValue(null, System.Delegate.CreateDelegate(type, method));
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public DelegateBinder()
		{
			RuntimeInit.Initialize();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		static DelegateBinder()
		{
			RuntimeInit.Initialize();
			s_module = typeof(DelegateBinder).Assembly.ManifestModule;
		}
	}
}
