// Stands in for KriptoFX Realistic Effects' particle gravity components (global RFX1_*): hold their particle system and target; they pull nothing.
using UnityEngine;

public class RFX1_ParticleGravityPoint : MonoBehaviour
{
	public Transform target;
	public ParticleSystem ps;
}

public class RFX1_ParticleGravityBezierLine : MonoBehaviour
{
}
