// Stands in for Rewired's ActionIdProperty attribute (Rewired): marks an int field as an action or category id from a constants class (inspector only).
using System;
using UnityEngine;

namespace Rewired
{
	[AttributeUsage(AttributeTargets.Field)]
	public class ActionIdPropertyAttribute : PropertyAttribute
	{
		public Type Type { get; private set; }

		public ActionIdPropertyAttribute(Type type)
		{
			Type = type;
		}
	}
}
