// Stands in for Unity's AOT (MonoPInvokeCallback): marks a static method that native code calls back; .NET needs no mark.
using System;

namespace AOT
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class MonoPInvokeCallbackAttribute : Attribute
	{
		public Type type;

		public MonoPInvokeCallbackAttribute(Type type)
		{
			this.type = type;
		}
	}
}
