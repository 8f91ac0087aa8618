// The start's access to the game data under assets/ (read by the engine stand-in's AssetLoader) and the art-less prefabs it makes in code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// Finds the assets folder, hands out the data assets the scenes are wired with, and makes the prefabs the data
	/// names but that have no art here (machine visuals, conveyor items ...): a GameObject holding the component the
	/// referencing field asks for.
	/// </summary>
	public static class GameAssets
	{
		static readonly Assembly s_Game = typeof(FlowManager).Assembly;

		/// <summary>The repo's assets/ folder (or GAME_ASSETS): next to the executable or above it, else under the working folder or above.</summary>
		public static string FindAssetsFolder()
		{
			string env = Environment.GetEnvironmentVariable("GAME_ASSETS");
			if (!string.IsNullOrEmpty(env) && Directory.Exists(env)) return env;
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string candidate = Path.Combine(d.FullName, "assets");
					if (Directory.Exists(candidate) && File.Exists(Path.Combine(d.FullName, "Game.slnx"))) return candidate;
				}
			}
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
				for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
				{
					string candidate = Path.Combine(d.FullName, "assets");
					if (Directory.Exists(candidate)) return candidate;
				}
			return Path.Combine(Directory.GetCurrentDirectory(), "assets");
		}

		/// <summary>The asset of that type named like the type, else the first one of that type; null (and a warning) if none.</summary>
		public static T One<T>(string name = null) where T : UnityEngine.Object
		{
			T found = AssetLoader.Load<T>(name ?? typeof(T).Name);
			if (found == null)
			{
				T[] all = AssetLoader.LoadAll<T>();
				if (all.Length > 0) found = all[0];
			}
			if (found == null) Debug.LogWarning("[Host] no " + typeof(T).Name + " asset" + (name != null ? " named '" + name + "'" : "") + " under " + AssetLoader.rootFolder);
			return found;
		}

		/// <summary>The asset of that type, or a new blank instance of it (fields at Unity's defaults) when the data has none.</summary>
		public static T OneOrBlank<T>() where T : ScriptableObject
		{
			T[] all = AssetLoader.LoadAll<T>();
			T found = AssetLoader.Load<T>(typeof(T).Name) ?? (all.Length > 0 ? all[0] : null);
			if (found != null) return found;
			found = ScriptableObject.CreateInstance<T>();
			found.name = typeof(T).Name;
			Wiring.Defaults(found);
			AssetLoader.Register(found.name, found);
			return found;
		}

		/// <summary>
		/// Before any data asset is read: every name a data file gives to a field holding a GameObject or a component, when
		/// no asset of that name exists, becomes a prefab made here (GameObject + that component), so the reference resolves.
		/// A field typed with an abstract machine visual gets the visual class that matches the definition's type.
		/// </summary>
		public static void MakeReferencedPrefabs()
		{
			string root = AssetLoader.rootFolder;
			if (!Directory.Exists(root)) return;
			HashSet<string> assetNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			List<(string file, JsonElement json, Type type)> docs = new List<(string, JsonElement, Type)>();
			foreach (string file in Directory.GetFiles(root, "*.json", SearchOption.AllDirectories))
			{
				assetNames.Add(Path.GetFileNameWithoutExtension(file));
				try
				{
					JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
					JsonElement r = doc.RootElement;
					if (r.ValueKind != JsonValueKind.Object) continue;
					if (r.TryGetProperty("$name", out JsonElement n) && n.ValueKind == JsonValueKind.String) assetNames.Add(n.GetString());
					Type t = r.TryGetProperty("$type", out JsonElement tn) && tn.ValueKind == JsonValueKind.String ? FindType(tn.GetString()) : null;
					if (t != null) docs.Add((file, r, t));
				}
				catch (Exception) { }
			}
			// every prefab exists (bare) before any is given its parts, as filling them may read data that names the others
			List<(GameObject go, Type comp, bool instanced)> made = new List<(GameObject, Type, bool)>();
			foreach (var d in docs) MakeFor(d.json, d.type, assetNames, 0, made);
			// every prefab has its component before any part is filled, as the data loaded while filling names them
			List<Component> comps = made.Select(m => m.comp != null ? m.go.AddComponent(m.comp) : null).ToList();
			for (int i = 0; i < made.Count; i++)
			{
				var m = made[i];
				if (m.comp != null)
				{
					Component c = comps[i];
					Wiring.Fill(c, 1);
					FinishVisual(c);
				}
				if (m.instanced) AddInstancing(m.go);
			}
			// the nexus's team marker: its icon sprite under a pivot that turns with the machine
			GameObject marker = AssetLoader.Load<GameObject>("Nexus Team Indicator");
			if (marker != null && marker.GetComponentInChildren<SpriteRenderer>(true) == null) new GameObject("Team Icon").AddComponent<SpriteRenderer>().transform.SetParent(marker.transform, false);
		}

		static void MakeFor(JsonElement json, Type type, HashSet<string> assetNames, int depth, List<(GameObject go, Type comp, bool instanced)> made)
		{
			if (json.ValueKind != JsonValueKind.Object || depth > 6) return;
			foreach (FieldInfo f in Wiring.Fields(type, true))
			{
				if (!json.TryGetProperty(f.Name, out JsonElement v)) continue;
				Type ft = f.FieldType;
				Type et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : ft;
				if (et == typeof(GameObject) || typeof(Component).IsAssignableFrom(et))
				{
					foreach (string name in Names(v))
					{
						if (assetNames.Contains(name)) continue;
						Type comp = et == typeof(GameObject) ? null : ConcreteFor(et, type);
						if (et != typeof(GameObject) && comp == null) continue;
						assetNames.Add(name);
						GameObject go = AssetLoader.CreatePrefab(name);
						if (Wiring.Verbose) Debug.Log("[Host] prefab '" + name + "'" + (comp != null ? " with " + comp.Name : ""));
						made.Add((go, comp, f.Name.IndexOf("ConveyorResourcePrefab", StringComparison.OrdinalIgnoreCase) >= 0));
					}
				}
				else if (!typeof(UnityEngine.Object).IsAssignableFrom(et) && et.IsClass && et != typeof(string))
				{
					if (v.ValueKind == JsonValueKind.Array) foreach (JsonElement e in v.EnumerateArray()) MakeFor(e, et, assetNames, depth + 1, made);
					else MakeFor(v, et, assetNames, depth + 1, made);
				}
			}
		}

		static IEnumerable<string> Names(JsonElement v)
		{
			if (v.ValueKind == JsonValueKind.String) { if (v.GetString().Length > 0) yield return v.GetString(); }
			else if (v.ValueKind == JsonValueKind.Array)
				foreach (JsonElement e in v.EnumerateArray())
					if (e.ValueKind == JsonValueKind.String && e.GetString().Length > 0) yield return e.GetString();
		}

		/// <summary>A prefab asset with one component (and its fields at Unity's defaults, parts filled in).</summary>
		public static GameObject MakePrefab(string name, Type component)
		{
			GameObject go = AssetLoader.CreatePrefab(name);
			if (Wiring.Verbose) Debug.Log("[Host] prefab '" + name + "'" + (component != null ? " with " + component.Name : ""));
			if (component != null)
			{
				Component c = go.AddComponent(component);
				Wiring.Fill(c, 1);
				FinishVisual(c);
			}
			return go;
		}

		/// <summary>A machine visual's art-less parts: a blank animation (a depot's two lifts too); a planter's four plant slots (at the machine's own matrix); a high-voltage cable's end connector on its own matrix; a rail's track mesh an empty mesh to bend and its generator's chain (spline, path, spots, colliders by the pool).</summary>
		static void FinishVisual(Component c)
		{
			if (c is MachineBasedLogisticsObject visual && visual.animData != null && visual.animData.animationData == null)
				visual.animData.animationData = BlankClip();
			if (c is PlanterVisuals planter && planter.plantMeshMatrixIndices.Count < 4)
				planter.plantMeshMatrixIndices.AddRange(new int[4 - planter.plantMeshMatrixIndices.Count]);
			if (c is HighVoltageCableVisuals cable) cable.endConnIndex = 1; // the end connector moves its baked data's second matrix (the start its first)
			if (c is StructureVisuals structure && structure._colliderVariationAssignment.Length == 0) // the one collider of its baked data, in every variation
				structure._colliderVariationAssignment = new[] { VariationIndex.Everything };
			if (c is ConveyorVisuals belt) // one shape visual per belt shape, each with the one build effect and hologram the data has
			{
				for (int i = belt.visuals.Count; i < (int)ConveyorInstance.BeltShape.NumTypes; i++) { BeltShapeVisuals v = Wiring.Make<BeltShapeVisuals>(((ConveyorInstance.BeltShape)i) + " Belt", c.transform); v.beltShape = (ConveyorInstance.BeltShape)i; Wiring.Fill(v, 1); belt.visuals.Add(v); }
				// a static mesh per shape, the vertical belt's pieces after it (ConveyorMachineList's VERT_ offsets)
				GPUInstancer.GPUInstancerPrefab mesh = InstancedPrefab("Belt Mesh").GetComponent<GPUInstancer.GPUInstancerPrefab>();
				if (belt.gpuiStaticMeshes.Length == 0) belt.gpuiStaticMeshes = Enumerable.Range(0, (int)ConveyorInstance.BeltShape.Vertical + 6).Select(i => new GpuiPrefabSettings { prefab = mesh, matrixIndex = 0 }).ToArray();
			}
			if (c is TransitDepotVisuals depot)
				foreach (var lift in new[] { depot.leftAnimData, depot.rightAnimData })
					if (lift != null && lift.animationData == null) lift.animationData = BlankClip();
			if (c is TransitCableVisuals rail && rail.myTrackMesh != null && rail.myTrackMesh.inputMesh == null)
			{
				MonorailTrackMesh track = rail.myTrackMesh;
				track.inputMesh = new Mesh();
				// its generator as the prefab chains it: the spline through the rail's four points, its path, a spot at each path point, a collider made there by the pool (a one-metre box on the machines' layer)
				foreach (Component point in new Component[] { track.startPt, track.controlPtA, track.controlPtB, track.endPt })
					point.transform.SetParent(track.curvySpline.transform, false);
				foreach (Component module in new Component[] { track.buildPath, track.buildVolumeSpots, track.curvyCreateColliders })
					module.transform.SetParent(track.curvyGenerator.transform, false);
				track.buildPath.Spline = track.curvySpline;
				track.buildVolumeSpots.Path = track.buildPath;
				track.curvyCreateColliders.Spots = track.buildVolumeSpots;
				track.curvyCreateColliders.Pool = track.curvyPrefabPool;
				track.curvyPrefabPool.Prefab = AssetLoader.CreatePrefab("Rail Collider");
				track.curvyPrefabPool.Prefab.layer = LayerMask.NameToLayer("Constructable");
				track.curvyPrefabPool.Prefab.AddComponent<BoxCollider>();
			}
		}

		/// <summary>
		/// A machine whose baked data has no collider gets its own copy with one, as baking its prefab would: a box of the
		/// machine's size over its mesh (along the mesh's up; a charge's mesh faces out of the surface along its forward) on the
		/// Constructable layer, tagged and marked for what interacting does (a chest's inventory, a charge's detonation, else
		/// the machine's screen).
		/// </summary>
		public static void MachineCollider(BuilderInfo info)
		{
			if (info.bakedData == null || info.bakedData.colliderData.Length > 0) return;
			BakedMachineData baked = UnityEngine.Object.Instantiate(info.bakedData);
			baked.name = info.name + " Baked Data";
			if (baked.matrices.Length == 0) baked.matrices = new[] { new MachineMatrices.MatrixInstData { localMatrix = Unity.Mathematics.float4x4.identity, parentIndex = -1 } };
			bool chest = info is ChestDefinition, charge = info is ExplosiveDefinition;
			baked.colliderData = new[] { new BakedColliderData { colliderType = PropStreaming.MachineColliderManager.ColliderType.Box, colliderOffset = charge ? new Vector3(0, 0, info.dimensions.z * 0.5f) : new Vector3(0, info.dimensions.y * 0.5f, 0),
				colliderSize = info.dimensions, colliderTag = "IInteractable", colliderLayer = LayerMask.NameToLayer("Constructable"),
				hasInventoryInteractable = chest, hasExplosiveInteractable = charge, hasMenuInteractable = !chest && !charge } };
			info.bakedData = baked;
		}

		static MachineAnimations.AnimClipScriptableObject s_BlankClip;

		/// <summary>A machine animation with no keyframes (the baked clips are art): plays, moves nothing.</summary>
		public static MachineAnimations.AnimClipScriptableObject BlankClip()
		{
			if (s_BlankClip != null) return s_BlankClip;
			s_BlankClip = ScriptableObject.CreateInstance<MachineAnimations.AnimClipScriptableObject>();
			s_BlankClip.name = "Blank Machine Animation";
			Wiring.Defaults(s_BlankClip);
			if (s_BlankClip.frameRate <= 0) s_BlankClip.frameRate = 30;
			return s_BlankClip;
		}

		/// <summary>A prefab drawn by GPU instancing: a GPUInstancerPrefab with its own prototype pointing back at the prefab.</summary>
		public static GameObject InstancedPrefab(string name)
		{
			GameObject go = AssetLoader.CreatePrefab(name);
			AddInstancing(go);
			return go;
		}

		public static void AddInstancing(GameObject go)
		{
			GPUInstancer.GPUInstancerPrefab gp = go.AddComponent<GPUInstancer.GPUInstancerPrefab>();
			GPUInstancer.GPUInstancerPrefabPrototype proto = ScriptableObject.CreateInstance<GPUInstancer.GPUInstancerPrefabPrototype>();
			proto.name = go.name + " Prototype";
			proto.prefabObject = go;
			gp.prefabPrototype = proto;
		}

		/// <summary>The concrete component class for a field type: itself, or for a machine visual the one made for that definition.</summary>
		public static Type ConcreteFor(Type fieldType, Type owner)
		{
			if (!fieldType.IsAbstract) return fieldType;
			if (fieldType == typeof(MachineBasedLogisticsObject) || fieldType.IsAssignableFrom(typeof(MachineBasedLogisticsObject)))
			{
				Type v = VisualsFor(owner);
				if (v != null) return v;
			}
			return s_Game.GetTypes().FirstOrDefault(t => !t.IsAbstract && fieldType.IsAssignableFrom(t) && !t.ContainsGenericParameters);
		}

		/// <summary>The MachineVisuals&lt;T, V&gt; class whose V is that definition type (or one of its bases).</summary>
		public static Type VisualsFor(Type definition)
		{
			for (Type d = definition; d != null && d != typeof(ScriptableObject); d = d.BaseType)
				foreach (Type t in s_Game.GetTypes())
				{
					if (t.IsAbstract || t.ContainsGenericParameters) continue;
					for (Type b = t.BaseType; b != null; b = b.BaseType)
						if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(MachineVisuals<,>) && b.GetGenericArguments()[1] == d) return t;
				}
			return null;
		}

		public static Type FindType(string name)
		{
			Type t = s_Game.GetType(name);
			if (t != null) return t;
			foreach (Type x in s_Game.GetTypes()) if (x.Name == name || x.FullName == name) return x;
			foreach (Type x in typeof(UnityEngine.Object).Assembly.GetTypes()) if (x.Name == name || x.FullName == name) return x;
			return null;
		}
	}
}
