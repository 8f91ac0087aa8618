// Stands in for Unity's UnityEngine.SceneManagement.Scene: a handle to a loaded scene and its root objects.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		internal int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }

		internal SceneManager.SceneData data { get { return SceneManager.Data(m_Handle); } }

		public int handle { get { return m_Handle; } }
		public string name { get { SceneManager.SceneData d = data; return d != null ? d.name : null; } set { SceneManager.SceneData d = data; if (d != null) d.name = value; } }
		/// <summary>
		/// Made from the name; Unity gives the asset path, empty for a created scene.
		/// </summary>
		public string path { get { SceneManager.SceneData d = data; return d != null ? "Assets/Scenes/" + d.name + ".unity" : ""; } }
		public int buildIndex { get { SceneManager.SceneData d = data; return d != null ? d.buildIndex : -1; } }
		public bool isLoaded { get { SceneManager.SceneData d = data; return d != null && d.loaded; } }
		public bool isDirty { get { return false; } }
		public int rootCount { get { return GetRootGameObjects().Length; } }

		public bool IsValid() { return data != null; }

		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> list = new List<GameObject>();
			GetRootGameObjects(list);
			return list.ToArray();
		}

		public void GetRootGameObjects(List<GameObject> rootGameObjects)
		{
			rootGameObjects.Clear();
			foreach (GameObject go in ObjectRegistry.gameObjects.ToArray())
				if (!go.m_Destroyed && go.transform.m_Parent == null && go.m_SceneHandle == m_Handle) rootGameObjects.Add(go);
		}

		public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
		public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
		public override bool Equals(object other) { return other is Scene s && s.m_Handle == m_Handle; }
		public override int GetHashCode() { return m_Handle; }
		public override string ToString() { return name ?? ""; }
	}

	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public enum UnloadSceneOptions
	{
		None = 0,
		UnloadAllEmbeddedSceneObjects = 1
	}

	public struct LoadSceneParameters
	{
		public LoadSceneMode loadSceneMode;
		public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; }
	}
}
