// Stands in for Unity's Post Processing v2 parameters (ParameterOverride and its float, colour, texture and bool kinds): values held as set.
using System;
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
	[Serializable]
	public class ParameterOverride<T>
	{
		public T value;

		public static implicit operator T(ParameterOverride<T> prop) { return prop.value; }
	}

	[Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
	[Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
	[Serializable] public sealed class ColorParameter : ParameterOverride<Color> { }
	[Serializable] public sealed class TextureParameter : ParameterOverride<Texture> { }
}
