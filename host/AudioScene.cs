// The start's audio wiring: the FMOD event references the scene objects hold, from assets/Defines/AudioSceneEvents.txt.
using System.Text.Json;
using UnityEngine;

namespace Host
{
	/// <summary>Sets a scene component's event references (its fields under its class name in the data file). No banks ship: an event is its guid.</summary>
	public static class AudioScene
	{
		public static Component Events(Component c)
		{
			TextAsset data = AssetLoader.Load<TextAsset>("AudioSceneEvents");
			if (data == null) return c;
			using (JsonDocument doc = JsonDocument.Parse(data.text))
				if (doc.RootElement.TryGetProperty(c.GetType().Name, out JsonElement fields)) AssetLoader.Apply(c, fields.GetRawText());
			return c;
		}
	}
}
