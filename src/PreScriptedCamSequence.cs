using UnityEngine;

/// <summary>
/// A scripted camera sequence that the free camera can play: the animator that drives it.
/// </summary>
[System.Serializable]
public class PreScriptedCamSequence
{
	public Animator cameraAnimator;
}
