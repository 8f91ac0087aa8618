/*
 * Flashlight held item: OnUpdate turns it on while it is equipped and selected and off otherwise,
 * and isActive also needs that on state. ToggleLight flips the lightOn flag and the arm animation,
 * and OnClick applies the flag to the light object and the lens material.
 */
using UnityEngine;

public class Flashlight : Equipment
{
	[SerializeField]
	private GameObject lightObj;

	private bool _isOn;

	[SerializeField] private Material onMaterial;
	[SerializeField] private Material offMaterial;
	[SerializeField] private MeshRenderer mr;
	
	bool lightOn = true;

	[SerializeField]
	int materialIndex = 2;
	
	public override bool isActive
	{
		get
		{
			return isOn && equippedToToolbar && Player.instance.toolbar.selectedEquippableResource == info;
		}
	}

	public bool isOn => _isOn;

	/// <summary>
	/// Raises the flashlightOn animator flag and lights the beam object, then TurnOff hides the
	/// item until OnUpdate sees it selected.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		
		Player.instance.fpcontroller.armsAnimator.SetBool("flashlightOn", true);
		
		lightObj.SetActive(true);
		lightOn = true;
		TurnOff();
	}

	protected override void OnUpdate()
	{
		Player.instance.fpcontroller.armsAnimator.SetBool("flashlightOut", isActive);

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

	public void OnClick()
	{
		lightObj.SetActive(lightOn);
		
		// The material array is copied, the slot at materialIndex is swapped, and the array is
		// assigned back.
		Material[] materials = mr.sharedMaterials;

		materials[materialIndex] = lightOn ? onMaterial : offMaterial;

		mr.materials = materials;
	}

	public void ToggleLight()
	{
		if (isActive)
		{
			lightOn = !lightOn;
			Player.instance.fpcontroller.armsAnimator.SetBool("flashlightOn", lightOn);
		}
	}

	public void TurnOn()
	{
		Player.instance.fpcontroller.armsAnimator.SetBool("flashlightOut", true);
		
		_isOn = true;
		mainObj.SetActive(true);
	}

	public void TurnOff()
	{
		Player.instance.fpcontroller.armsAnimator.SetBool("flashlightOut", false);
		
		_isOn = false;
		mainObj.SetActive(false);
	}
	
}
