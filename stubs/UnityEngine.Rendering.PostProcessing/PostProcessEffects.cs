// Stands in for Unity's Post Processing v2 effects (settings, renderers, profile, volume, layer): settings held; no effect is rendered.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
	public enum PostProcessEvent { BeforeTransparent = 0, BeforeStack = 1, AfterStack = 2 }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class PostProcessAttribute : Attribute
	{
		public readonly Type renderer;
		public readonly PostProcessEvent eventType;
		public readonly string menuItem;
		public readonly bool allowInSceneView;

		public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
		{
			this.renderer = renderer;
			this.eventType = eventType;
			this.menuItem = menuItem;
			this.allowInSceneView = allowInSceneView;
		}
	}

	[Serializable]
	public class PostProcessEffectSettings : ScriptableObject
	{
		public bool active = true;
		public BoolParameter enabled = new BoolParameter { value = false };

		public virtual bool IsEnabledAndSupported(PostProcessRenderContext context) { return enabled.value; }
	}

	public abstract class PostProcessEffectRenderer
	{
		public virtual void Init() { }
		public abstract void Render(PostProcessRenderContext context);
	}

	public abstract class PostProcessEffectRenderer<T> : PostProcessEffectRenderer where T : PostProcessEffectSettings
	{
		public T settings { get; internal set; }
	}

	[Serializable] public sealed class Bloom : PostProcessEffectSettings { public FloatParameter intensity = new FloatParameter { value = 0f }; }
	[Serializable] public sealed class AmbientOcclusion : PostProcessEffectSettings { public FloatParameter intensity = new FloatParameter { value = 0f }; }

	public sealed class PostProcessProfile : ScriptableObject
	{
		public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

		public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
		{
			foreach (var s in settings)
			{
				// Any subclass of T matches in this stub, while the package matches only the exact
				// type.
				if (s is T t) { outSetting = t; return true; }
			}
			outSetting = null;
			return false;
		}

	}

	public sealed class PostProcessVolume : MonoBehaviour
	{
		public PostProcessProfile sharedProfile;
		public float weight = 1f;
		PostProcessProfile m_Profile;

		/// <summary>This volume's own copy of the shared profile, made on first use.</summary>
		public PostProcessProfile profile
		{
			get
			{
				if (m_Profile == null)
				{
					m_Profile = ScriptableObject.CreateInstance<PostProcessProfile>();
					if (sharedProfile != null)
						foreach (var s in sharedProfile.settings)
							if (s != null) m_Profile.settings.Add(Instantiate(s));
				}
				return m_Profile;
			}
			set { m_Profile = value; }
		}
	}

	public sealed class PostProcessLayer : MonoBehaviour
	{
		public enum Antialiasing { None = 0, FastApproximateAntialiasing = 1, SubpixelMorphologicalAntialiasing = 2, TemporalAntialiasing = 3 }

		public Antialiasing antialiasingMode = Antialiasing.None;
	}
}
