/*
 * Serializable data for constructor types: a named entry, and a list holding entries, a selected
 * index starting at -1, and two flags.
 */
using UnityEngine;
using System;
using Layout;

namespace Voxeland5
{
	[Serializable]
	public class ConstructorType
	{
		public string name = "Constructor";

		public ConstructorType()
		{
		}
	}

	[Serializable]
	public class ConstructorTypeList
	{
		public ConstructorType[] array = new ConstructorType[0];
		public int selected = -1;
		public bool expanded = false;

		public bool changeBlockData = false;
	}
}
