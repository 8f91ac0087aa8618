// Stands in for Final IK (RootMotion.FinalIK): IK components and the full-body solver's effectors; they hold targets and weights and move no bones.
using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
	[Serializable]
	public class IKEffector
	{
		public Transform target;
		public float positionWeight;
		public float rotationWeight;
	}

	[Serializable]
	public class IKSolverFullBodyBiped
	{
		public IKEffector leftHandEffector = new IKEffector();
		public IKEffector rightHandEffector = new IKEffector();
		public IKEffector leftFootEffector = new IKEffector();
		public IKEffector rightFootEffector = new IKEffector();
	}

	public class FullBodyBipedIK : MonoBehaviour
	{
		public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();
	}

	public class AimIK : MonoBehaviour
	{
	}

	public class LimbIK : MonoBehaviour
	{
	}
}
