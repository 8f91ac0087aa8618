// Stands in for Unity's UnityEngine.SceneManagement.SceneManager: loading a scene by name runs the builder the start registered for it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		internal sealed class SceneData
		{
			public int handle;
			public string name;
			public int buildIndex = -1;
			public bool loaded;
		}

		sealed class Pending
		{
			public AsyncOperation op;
			public string name;
			public LoadSceneMode mode;
			public bool unload;
			public int unloadHandle;
			public bool sync;
			public int readyFrame;
		}

		static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
		static readonly List<string> s_BuildOrder = new List<string>();
		static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
		static readonly List<int> s_LoadOrder = new List<int>();
		static readonly List<Pending> s_Pending = new List<Pending>();
		static int s_NextHandle = 1;
		static int s_Active;
		static int s_Building;
		static int s_DontDestroy;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;
		public static event UnityAction<Scene, Scene> activeSceneChanged;

		/// <summary>Registers what loading the scene 'name' builds (its root objects). Called by the start and the tests.</summary>
		public static void RegisterSceneBuilder(string name, Action builder)
		{
			if (!s_Builders.ContainsKey(name)) s_BuildOrder.Add(name);
			s_Builders[name] = builder;
		}

		/// <summary>Whether a builder is registered for that scene name.</summary>
		public static bool HasSceneBuilder(string name) { return name != null && s_Builders.ContainsKey(name); }

		internal static SceneData Data(int handle)
		{
			SceneData d;
			return s_Scenes.TryGetValue(handle, out d) ? d : null;
		}

		internal static Scene SceneFromHandle(int handle) { return new Scene(handle); }

		internal static int DontDestroyScene
		{
			get
			{
				if (s_DontDestroy == 0)
				{
					s_DontDestroy = s_NextHandle++;
					s_Scenes[s_DontDestroy] = new SceneData { handle = s_DontDestroy, name = "DontDestroyOnLoad", loaded = true };
				}
				return s_DontDestroy;
			}
		}

		// The scene new GameObjects go into: the one being built, else the active one (an untitled scene at first).
		internal static int ActiveSceneHandle
		{
			get
			{
				if (s_Building != 0) return s_Building;
				if (s_Active == 0) s_Active = NewScene("", -1).handle;
				return s_Active;
			}
		}

		static SceneData NewScene(string name, int buildIndex)
		{
			SceneData d = new SceneData { handle = s_NextHandle++, name = name, buildIndex = buildIndex, loaded = true };
			s_Scenes[d.handle] = d;
			s_LoadOrder.Add(d.handle);
			return d;
		}

		public static int sceneCount { get { return s_LoadOrder.Count; } }
		/// <summary>
		/// Same as sceneCount here; in Unity sceneCount also counts scenes still loading or
		/// unloading.
		/// </summary>
		public static int loadedSceneCount { get { return s_LoadOrder.Count; } }
		public static int sceneCountInBuildSettings { get { return s_BuildOrder.Count; } }

		public static Scene GetActiveScene() { return new Scene(ActiveSceneHandle); }

		public static bool SetActiveScene(Scene scene)
		{
			SceneData d = scene.data;
			if (d == null || !d.loaded || scene.m_Handle == s_DontDestroy) return false;
			Scene old = new Scene(s_Active);
			s_Active = scene.m_Handle;
			if (old.m_Handle != s_Active) activeSceneChanged?.Invoke(old, scene);
			return true;
		}

		public static Scene GetSceneAt(int index) { return new Scene(s_LoadOrder[index]); }

		/// <summary>
		/// Matches the name only; Unity also accepts the scene's path.
		/// </summary>
		public static Scene GetSceneByName(string name)
		{
			foreach (int h in s_LoadOrder)
				if (s_Scenes[h].name == name) return new Scene(h);
			return new Scene(0);
		}

		public static Scene GetSceneByBuildIndex(int buildIndex)
		{
			foreach (int h in s_LoadOrder)
				if (s_Scenes[h].buildIndex == buildIndex) return new Scene(h);
			return new Scene(0);
		}

		public static Scene CreateScene(string sceneName)
		{
			return new Scene(NewScene(sceneName, -1).handle);
		}

		public static void MoveGameObjectToScene(GameObject go, Scene scene)
		{
			if (go == null || scene.data == null) return;
			if (go.transform.m_Parent != null)
			{
				Debug.LogError("Gameobject is not a root in a scene");
				return;
			}
			go.MoveToScene(scene.m_Handle);
		}

		// ----- loading -----

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (!CheckBuilder(sceneName)) return;
			s_Pending.Add(new Pending { op = new AsyncOperation(), name = sceneName, mode = mode, sync = true });
		}

		/// <summary>
		/// An index out of range throws here; Unity logs an error instead.
		/// </summary>
		public static void LoadScene(int sceneBuildIndex) { LoadScene(s_BuildOrder[sceneBuildIndex], LoadSceneMode.Single); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!CheckBuilder(sceneName)) return null;
			Pending p = new Pending { op = new AsyncOperation(), name = sceneName, mode = mode };
			s_Pending.Add(p);
			return p.op;
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) { return LoadSceneAsync(sceneName, parameters.loadSceneMode); }

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			if (sceneBuildIndex < 0 || sceneBuildIndex >= s_BuildOrder.Count)
			{
				Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded");
				return null;
			}
			return LoadSceneAsync(s_BuildOrder[sceneBuildIndex], mode);
		}

		static bool CheckBuilder(string sceneName)
		{
			if (sceneName != null && s_Builders.ContainsKey(sceneName)) return true;
			Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings (no builder registered)");
			return false;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

		public static AsyncOperation UnloadSceneAsync(Scene scene) { return UnloadSceneAsync(scene, UnloadSceneOptions.None); }

		public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
		{
			SceneData d = scene.data;
			// Unloading the last loaded scene is allowed here; Unity refuses it with an error.
			if (d == null || !d.loaded || scene.m_Handle == s_DontDestroy)
			{
				Debug.LogError("Scene to unload is invalid");
				return null;
			}
			foreach (Pending q in s_Pending)
				if (q.unload && q.unloadHandle == scene.m_Handle) return q.op;
			Pending p = new Pending { op = new AsyncOperation(), unload = true, unloadHandle = scene.m_Handle };
			s_Pending.Add(p);
			return p.op;
		}

		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }

		// Called by the player loop at the start of each frame: unloads go through at once; a load reaches 0.9
		// in the frame after it was asked for and activates (runs its builder) in the next one when
		// allowSceneActivation is set. Operations finish in order: a held activation holds those behind it.
		internal static void ProcessPending()
		{
			foreach (Pending q in s_Pending)
				if (!q.unload && !q.sync && q.op.progress < 0.9f)
				{
					q.op.progress = 0.9f;
					q.readyFrame = Time.frameCount;
				}
			while (s_Pending.Count > 0)
			{
				Pending p = s_Pending[0];
				if (p.unload)
				{
					s_Pending.RemoveAt(0);
					Unload(p.unloadHandle);
					p.op.Complete();
					continue;
				}
				if (!p.sync && (p.readyFrame >= Time.frameCount || !p.op.allowSceneActivation)) return;
				s_Pending.RemoveAt(0);
				Activate(p);
			}
		}

		static void Activate(Pending p)
		{
			if (p.mode == LoadSceneMode.Single)
				foreach (int h in s_LoadOrder.ToArray()) Unload(h);
			SceneData d = NewScene(p.name, s_BuildOrder.IndexOf(p.name));
			Scene scene = new Scene(d.handle);
			if (p.mode == LoadSceneMode.Single || s_Active == 0 || Data(s_Active) == null) SetActiveScene(scene);
			int prev = s_Building;
			s_Building = d.handle;
			try { s_Builders[p.name](); }
			catch (Exception e) { Debug.LogException(e); }
			finally { s_Building = prev; }
			p.op.Complete();
			if (sceneLoaded != null)
				try { sceneLoaded(scene, p.mode); }
				catch (Exception e) { Debug.LogException(e); }
		}

		static void Unload(int handle)
		{
			SceneData d = Data(handle);
			if (d == null || !d.loaded) return;
			Scene scene = new Scene(handle);
			foreach (GameObject go in scene.GetRootGameObjects()) go.DestroyNow();
			d.loaded = false;
			s_LoadOrder.Remove(handle);
			if (s_Active == handle) s_Active = s_LoadOrder.Count > 0 ? s_LoadOrder[0] : 0;
			if (sceneUnloaded != null)
				try { sceneUnloaded(scene); }
				catch (Exception e) { Debug.LogException(e); }
			s_Scenes.Remove(handle);
		}

		internal static void ResetScenes()
		{
			s_Scenes.Clear();
			s_LoadOrder.Clear();
			s_Pending.Clear();
			s_Active = 0;
			s_Building = 0;
			s_DontDestroy = 0;
			sceneLoaded = null;
			sceneUnloaded = null;
			activeSceneChanged = null;
		}
	}
}
