/*
 * Head lamp toggled through mainObj: Start switches it off, and then only an object named "Good
 * Headlamp" switches it on; any other object disables this component.
 */
using System;
using UnityEngine;

public class Headlamp : MonoBehaviour
{
	[SerializeField]
	private float lerpSpeed = 2;

	private bool _isOn;

	[SerializeField]
	private GameObject mainObj;

	public bool isOn => _isOn;

	private void Start()
	{
		TurnOff();

		if (!name.Equals("Good Headlamp"))
		{
			enabled = false;
			return;
		}
		
		TurnOn();
	}

	private void Update()
	{

	}

	public void ToggleLight()
	{
		_isOn = !isOn;
		mainObj.SetActive(_isOn);
	}

	public void TurnOff()
	{
		_isOn = false;
		mainObj.SetActive(false);
	}

	public void TurnOn()
	{
		_isOn = true;
		mainObj.SetActive(true);
	}
}
