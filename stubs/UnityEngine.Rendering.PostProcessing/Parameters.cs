// Stands in for Unity's Post Processing v2 parameters (ParameterOverride and its float, colour, texture and bool kinds): values held as set.
using System;
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
	public abstract class ParameterOverride
	{
		public bool overrideState;
	}

	[Serializable]
	public class ParameterOverride<T> : ParameterOverride
	{
		public T value;

		public ParameterOverride() : this(default(T), false) { }
		public ParameterOverride(T value) : this(value, false) { }

		public ParameterOverride(T value, bool overrideState)
		{
			this.value = value;
			this.overrideState = overrideState;
		}

		public void Override(T x)
		{
			overrideState = true;
			value = x;
		}

		public static implicit operator T(ParameterOverride<T> prop) { return prop.value; }
	}

	[Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
	[Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
	[Serializable] public sealed class ColorParameter : ParameterOverride<Color> { }
	[Serializable] public sealed class TextureParameter : ParameterOverride<Texture> { }
}
