/*
 * Each frame, once a Player exists, shows the jetpack object whenever the player's inventory holds
 * at least one of the set resource.
 */
using UnityEngine;

public class Jetpack : MonoBehaviour
{
	[SerializeField]
	private GameObject jetpackObj;

	[SerializeField] private ResourceInfo resourceInfo;

	private bool _isOn;

	public bool isOn => _isOn;

	private void Update()
	{
		if (Player.instance == null)
		{
			return;
		}
		
		_isOn = Player.instance.data.inventory.HasResources(resourceInfo, 1);
		jetpackObj.SetActive(isOn);
	}
}
