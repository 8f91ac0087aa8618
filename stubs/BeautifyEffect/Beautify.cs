// Stands in for Kronnect Beautify's Beautify component (BeautifyEffect): holds its settings and draws nothing.
using System;
using UnityEngine;

namespace BeautifyEffect
{
	public class Beautify : MonoBehaviour
	{
		public bool bloom;
		public bool anamorphicFlares;
		public float brightness = 1f;

		/// <summary>Holds a BEAUTIFY_QUALITY value. That enum lives with the game's code (src/BeautifyEffect), which this assembly cannot see, so it is held as an Enum.</summary>
		public Enum quality;
	}
}
