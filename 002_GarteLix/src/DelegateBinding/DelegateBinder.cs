/*
 * Fills each public field of a type, resolved from an offset token, with a delegate of that same
 * type bound to a static method.
 */
using System;
using System.Reflection;

namespace DelegateBinding
{
	internal class DelegateBinder
	{
		internal delegate void ObjectCallback(object o);

		internal static Module manifestModule;

		static DelegateBinder()
		{
			manifestModule = typeof(DelegateBinder).Assembly.ManifestModule;
		}

		internal static void BindDelegates(int typemdt)
		{
			Type type = manifestModule.ResolveType(33554432 + typemdt);
			FieldInfo[] fields = type.GetFields();
			foreach (FieldInfo obj in fields)
			{
				// Each field's own metadata token plus a fixed offset names the method it is bound
				// to.
				MethodInfo method = (MethodInfo)manifestModule.ResolveMethod(obj.MetadataToken + 100663296);
				obj.SetValue(null, Delegate.CreateDelegate(type, method));
			}
		}
	}
}
