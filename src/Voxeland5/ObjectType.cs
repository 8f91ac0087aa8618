/*
 * Stores object types, each a name plus an array of prefab transforms, and an ILayered list that
 * draws and edits them in the Layout GUI. The header shows an editable name, the body one field
 * and remove button per prefab plus an add button, and the list can insert, remove or swap types
 * by index.
 */
using UnityEngine;
using System;
using Layout;

namespace Voxeland5
{
	[Serializable]
	public class ObjectType
	{
		public string name = "Object";
		/// <summary>
		/// Starts with one empty slot, so a new object type shows one prefab field.
		/// </summary>
		public Transform[] prefabs = new Transform[1];
	}

	[Serializable]
	public class ObjectTypeList : ILayered
	{
		public ObjectType[] array = new ObjectType[0];

		public bool changeBlockData = false;
		public int selected { get; set; }
		public bool expanded { get; set; }

		public void OnLayerHeader(Layout.Layout layout, int num)
		{
			ObjectType objectType = array[num];

			layout.margin += 5;
			layout.rightMargin += 5;

			layout.Par(24, default, 0);

			// Leaves 18 pixels at the right, then centres the 18-high label in the 24-high row,
			// e.g. y moves down by (24-18)/2 = 3.
			Rect r = layout.Inset(layout.field.width - 18 - layout.margin - layout.rightMargin);
			r.y += (r.height - 18) / 2;
			r.height = 18;

			objectType.name = layout.EditableLabel(objectType.name, r);

			layout.margin -= 5;
			layout.rightMargin -= 5;
		}

		public void OnLayerGUI(Layout.Layout layout, int num)
		{
			ObjectType objectType = array[num];
			
			layout.margin += 5;
			layout.rightMargin += 5;

			// The removal waits until after the loop, so the array is not shrunk while the loop
			// still indexes it.
			int removePos = -1;

			for (int i=0; i<objectType.prefabs.Length; i++)
			{
				layout.Par();

				layout.Field(ref objectType.prefabs[i], null, layout.Inset(layout.field.width - 20 - layout.margin - layout.rightMargin));
				if (layout.Button(null, layout.Inset(20), default, default, "DPLayout_Remove")) removePos = i;
								
				layout.Par(3);
			}

			if (removePos >= 0) 
			{
				ArrayTools.RemoveAt(ref objectType.prefabs, removePos);
			}

			layout.Par();

			// This empty inset pushes the add button to the right edge, lining it up with the
			// remove buttons above.
			layout.Inset(layout.field.width - 20 - layout.margin - layout.rightMargin);

			if (layout.Button(null, layout.Inset(20), default, default, "DPLayout_Add"))
			{
				ArrayTools.Add(ref objectType.prefabs, null);
			}

			layout.Par(4);

			layout.margin -= 5;
			layout.rightMargin -= 5;
		}

		public void AddLayer(int addPos)
		{
			ArrayTools.Insert(ref array, addPos, new ObjectType() { name = "Objects Block" });
		}

		public void RemoveLayer(int num)
		{
			ArrayTools.RemoveAt(ref array, num);
		}

		public void SwitchLayers(int num1, int num2)
		{
			ArrayTools.Switch(array, num1, num2);
		}
	}
}
