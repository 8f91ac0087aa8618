/*
 * Scene ore deposit that tints its particle systems to a vein colour at start. When pinged, it
 * plays a particle effect for a set time and sounds a radar cue at its position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OreDeposit : MonoBehaviour
{
	[SerializeField]
	private ResourceInfo _type;

	[SerializeField]
	private List<ParticleSystem> particleSystems = new List<ParticleSystem>();

	[SerializeField]
	private Color resourceVeinColor = Color.white;

	[SerializeField]
	private ParticleSystem ps;

	[SerializeField]
	private float duration;

	[Obsolete]
	[SerializeField]
	private AudioSource audioSource;

	public ResourceInfo type => _type;

	private void Start()
	{
		// Only the vein colour's hue is used; each particle colour keeps its own saturation, value
		// and alpha.
		Color.RGBToHSV(resourceVeinColor, out var H, out var _, out var _);
		foreach (ParticleSystem particleSystem in particleSystems)
		{
			ParticleSystem.MainModule main = particleSystem.main;
			// Single-colour and two-colour start modes are retinted; gradient and other modes stay
			// unchanged.
			if (main.startColor.mode == ParticleSystemGradientMode.Color)
			{
				float a = main.startColor.color.a;
				Color.RGBToHSV(main.startColor.color, out var _, out var S, out var V);
				Color color = Color.HSVToRGB(H, S, V);
				color.a = a;
				// The start colour is copied, edited and assigned back, because editing the copy
				// alone does not change the particle system.
				ParticleSystem.MinMaxGradient startColor = main.startColor;
				startColor.color = color;
				main.startColor = startColor;
			}
			else if (main.startColor.mode == ParticleSystemGradientMode.TwoColors)
			{
				float a2 = main.startColor.colorMin.a;
				float a3 = main.startColor.colorMax.a;
				Color.RGBToHSV(main.startColor.colorMin, out var _, out var S2, out var V2);
				Color.RGBToHSV(main.startColor.colorMax, out var _, out var S3, out var V3);
				Color color2 = Color.HSVToRGB(H, S2, V2);
				color2.a = a2;
				Color color3 = Color.HSVToRGB(H, S3, V3);
				color3.a = a3;
				ParticleSystem.MinMaxGradient startColor2 = main.startColor;
				startColor2.colorMin = color2;
				startColor2.colorMax = color3;
				main.startColor = startColor2;
			}
		}
	}

	public void Ping()
	{
		// Stopping earlier coroutines first makes a repeated ping restart the timer, so an older
		// run cannot stop the particles early.
		StopAllCoroutines();
		StartCoroutine(PlayParticlesForDuration());
		Player.instance.audio.radarResourceFound.PlayAtPosition(base.transform.position);
	}

	private IEnumerator PlayParticlesForDuration()
	{
		ps.Play();
		yield return new WaitForSeconds(duration);
		ps.Stop();
	}
}
