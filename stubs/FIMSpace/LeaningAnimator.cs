// Stands in for FIMSpace's Leaning Animator (FIMSpace): the component and the bones it is set up with; it animates nothing.
using System;
using UnityEngine;

namespace FIMSpace
{
	public class LeaningAnimator : MonoBehaviour
	{
		public LeaningParameters Parameters = new LeaningParameters();
	}

	[Serializable]
	public class LeaningParameters
	{
		public Transform SpineStart;
		public Transform Neck;
	}
}
