// Stands in for FIMSpace's Bones Stimulator (FIMSpace.BonesStimulation): holds how strongly it would move the bones; moves nothing.
using UnityEngine;

namespace FIMSpace.BonesStimulation
{
	public class BonesStimulator : MonoBehaviour
	{
		public float StimulatorAmount = 1f;
	}
}
