// Stands in for Unity's UnityEngine.UI: helper so a copied control (Instantiate) gets its own event, as Unity's do.
namespace UnityEngine.UI
{
	internal static class OwnedEvent
	{
		// Instantiate copies a control's fields, so the copy would share the original's event object and
		// listeners; the owner's instance id tells a copy, which then starts with a fresh event.
		internal static T Get<T>(Object owner, ref T ev, ref int ownerId) where T : class, new()
		{
			int id = owner.GetInstanceID();
			if (ev == null || ownerId != id)
			{
				ev = new T();
				ownerId = id;
			}
			return ev;
		}

		internal static void Set<T>(Object owner, ref T ev, ref int ownerId, T value) where T : class
		{
			ev = value;
			ownerId = owner.GetInstanceID();
		}
	}
}
