// Stands in for Mirror's reader/writer registration: finds the built-in and the game's generated (GeneratedNetworkCode) readers and writers by signature.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Mirror
{
	internal static class SerializerLookup
	{
		/// <summary>Every public static method of each loaded Mirror.GeneratedNetworkCode class (looked up once per T).</summary>
		static List<MethodInfo> Generated()
		{
			var list = new List<MethodInfo>();
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.IsDynamic) continue;
				Type type;
				try { type = assembly.GetType("Mirror.GeneratedNetworkCode", false); }
				catch (Exception) { continue; }
				if (type != null) list.AddRange(type.GetMethods(BindingFlags.Public | BindingFlags.Static));
			}
			return list;
		}

		static MethodInfo FindIn(IEnumerable<MethodInfo> methods, Type returnType, Type first, Type second, string preferredPrefix)
		{
			MethodInfo found = null;
			foreach (MethodInfo method in methods)
			{
				if (method.IsGenericMethodDefinition || method.ReturnType != returnType) continue;
				ParameterInfo[] ps = method.GetParameters();
				if (second == null ? ps.Length != 1 : ps.Length != 2) continue;
				if (ps[0].ParameterType != first || (second != null && ps[1].ParameterType != second)) continue;
				if (found == null || method.Name.StartsWith(preferredPrefix)) found = method;
			}
			return found;
		}

		internal static Action<NetworkWriter, T> FindWriter<T>()
		{
			Type t = typeof(T);
			MethodInfo method = FindIn(typeof(NetworkWriterExtensions).GetMethods(BindingFlags.Public | BindingFlags.Static), typeof(void), typeof(NetworkWriter), t, "Write");
			if (method == null) method = FindIn(Generated(), typeof(void), typeof(NetworkWriter), t, "_Write_");
			if (method == null && t.IsArray && t.GetArrayRank() == 1)
				method = typeof(NetworkWriterExtensions).GetMethod(nameof(NetworkWriterExtensions.WriteArray)).MakeGenericMethod(t.GetElementType());
			if (method == null && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				method = typeof(NetworkWriterExtensions).GetMethod(nameof(NetworkWriterExtensions.WriteList)).MakeGenericMethod(t.GetGenericArguments()[0]);
			if (method != null) return (Action<NetworkWriter, T>)Delegate.CreateDelegate(typeof(Action<NetworkWriter, T>), method);
			return (writer, value) => throw new InvalidOperationException("No NetworkWriter writer for " + t.FullName);
		}

		internal static Func<NetworkReader, T> FindReader<T>()
		{
			Type t = typeof(T);
			MethodInfo method = FindIn(typeof(NetworkReaderExtensions).GetMethods(BindingFlags.Public | BindingFlags.Static), t, typeof(NetworkReader), null, "Read");
			if (method == null) method = FindIn(Generated(), t, typeof(NetworkReader), null, "_Read_");
			if (method == null && t.IsArray && t.GetArrayRank() == 1)
				method = typeof(NetworkReaderExtensions).GetMethod(nameof(NetworkReaderExtensions.ReadArray)).MakeGenericMethod(t.GetElementType());
			if (method == null && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				method = typeof(NetworkReaderExtensions).GetMethod(nameof(NetworkReaderExtensions.ReadList)).MakeGenericMethod(t.GetGenericArguments()[0]);
			if (method != null) return (Func<NetworkReader, T>)Delegate.CreateDelegate(typeof(Func<NetworkReader, T>), method);
			return reader => throw new InvalidOperationException("No NetworkReader reader for " + t.FullName);
		}
	}
}
