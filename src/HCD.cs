/*
 * Held device that glows with its speaker's voice: while a dialogue popup exists, its intensity
 * eases toward the popup's voice peak level when the shown entry has this device's speaker, and
 * toward zero otherwise. The intensity drives a global shader value and a light. It turns on and
 * off with toolbar selection like the other equipment.
 */
using UnityEngine;

public class HCD : Equipment
{
	public Light dynamicLight;

	public float volumeSmoother = 8.0f;
	public float volumeExpBoost = 0.3f;
	public float volumeMulBoost = 2f;

	public float minIntensity = 1.0f;
	public float maxIntensity = 3.0f;
	
	public float minRange     = 5f;
	public float maxRange     = 10f;

	private bool _isOn;
	private float currentIntensity;
	
	public override bool isActive
	{
		get { return isOn && equippedToToolbar && Player.instance.toolbar.selectedEquippableResource == info; }
	}

	public bool isOn => _isOn;

	protected override void Start()
	{
		base.Start();

		TurnOff();
	}

	protected override void OnUpdate()
	{
		Player.instance.fpcontroller.armsAnimator.SetBool("hcdOut", Player.instance.toolbar.selectedEquippableResource is HCDInfo);

		if (UIManager.instance && UIManager.instance.dialoguePopup)
		{
			DialogueEntryPopupUI entryPopup  = UIManager.instance.dialoguePopup;
			// Assumes info is an HCDInfo; the cast throws otherwise.
			NarrativeEntryData.Speaker speaker    = ((HCDInfo) info).speaker;

			int shaderId = ShaderIDManager.SparksVolume;
			// Speakers other than the two listed keep the Sparks shader id.
			switch (speaker)
			{
				case NarrativeEntryData.Speaker.Sparks: shaderId   = ShaderIDManager.SparksVolume; break;
				case NarrativeEntryData.Speaker.Paladin: shaderId  = ShaderIDManager.PaladinVolume; break;
			}

			if (entryPopup.currentEntryBeingShown != null &&
			    entryPopup.currentEntryBeingShown.speaker == speaker)
			{
				// With the defaults the target is clamp01(peak^0.3 × 2): a peak of 0.01 gives
				// about 0.50, and a peak of 0.1 or more clamps to 1. The smoothing factor is
				// deltaTime × 8.
				currentIntensity = Mathf.Lerp(currentIntensity, Mathf.Clamp01(Mathf.Pow(entryPopup.currentVoPeakLevel, volumeExpBoost)*volumeMulBoost), Time.deltaTime * volumeSmoother);
			}
			else
			{
				currentIntensity = Mathf.Lerp(currentIntensity, 0f, Time.deltaTime * volumeSmoother);
			}

			Shader.SetGlobalFloat(shaderId, currentIntensity);

			// With the default limits, an intensity of 0.5 gives a light intensity of 2 and a
			// range of 7.5.
			dynamicLight.intensity = Mathf.Lerp(minIntensity, maxIntensity, currentIntensity);
			dynamicLight.range = Mathf.Lerp(minRange, maxRange, currentIntensity);
		}

		if (isOn)
		{
			if (!equippedToToolbar || Player.instance.toolbar.selectedEquippableResource != info)
			{
				TurnOff();
			}
		}
		else
		{
			if (equippedToToolbar && Player.instance.toolbar.selectedEquippableResource == info)
			{
				TurnOn();
			}
		}
	}

	public void TurnOn()
	{
		_isOn = true;
		mainObj.SetActive(true);
	}

	public void TurnOff()
	{
		_isOn = false;
		mainObj.SetActive(false);
	}
}
