using UnityEngine;

/// <summary>
/// The resource radar (omniseeker) item: the frequency range it tunes over and the steps it tunes
/// by, the cone and range it senses in, and how near finds are discovered. The player's
/// PlayerOmniseeker does the seeking; it is on while this item is selected.
/// </summary>
[CreateAssetMenu(fileName = "ResourceRadarInfo_", menuName = "Resources/Equippable/Resource Radar Info")]
public class ResourceRadarInfo : EquippableResourceInfo
{
	[Header("Resource Radar")]
	[Tooltip("How far the radar senses, in world units.")]
	public float maxRange = 20f;

	[Tooltip("Half-angle of the sensing cone around the aim, in degrees.")]
	public float coneAngle = 30f;

	[Tooltip("Strength of a find at distance 1; farther finds weaken with distance.")]
	public float maxSignalStrength = 1f;

	[Header("Frequencies")]
	public int minFreq = 0;

	public int maxFreq = 1000;

	[Tooltip("The step sizes tuning can move by, switched between in frequency select mode.")]
	public int[] stepValues = new int[] { 1 };

	[Header("Discovery")]
	[Tooltip("Radius around the player in which frequencies are discovered while the radar is off.")]
	public int smallDiscoveryRadius = 5;

	[Tooltip("Radius around the player in which frequencies are discovered while the radar is on.")]
	public int largeDiscoveryRadius = 15;

	/// <summary>
	/// The last frame the seeker was refreshed, so an item in several slots refreshes once.
	/// </summary>
	[System.NonSerialized]
	private int lastRefreshFrame = -1;

	private PlayerOmniseeker omniseeker => Player.instance != null ? Player.instance.omniseeker : null;

	/// <summary>
	/// The seeker reads its own tuning and select inputs while selected; use does nothing more.
	/// </summary>
	public override void OnPress()
	{
	}

	public override void OnHold()
	{
	}

	public override void OnSelect()
	{
		if (omniseeker != null)
		{
			omniseeker.TurnOn();
		}
	}

	public override void OnDeselect()
	{
		if (omniseeker != null)
		{
			omniseeker.TurnOff();
		}
	}

	/// <summary>
	/// Nothing to set up: discovery starts with the next update of the toolbar row, and the seeker
	/// turns on when the item is selected.
	/// </summary>
	public override void OnEquip()
	{
	}

	/// <summary>
	/// Taken off the toolbar while selected, the seeker turns off with the deselection that
	/// follows; taken off unselected it is already off.
	/// </summary>
	public override void OnUnequip()
	{
	}

	/// <summary>
	/// Discovers around the player on every frame the radar is on the active row, and seeks and
	/// reads its inputs only while selected. The same item in several slots is refreshed once,
	/// through the selected slot when it is one of them.
	/// </summary>
	public override void OnUpdate(bool isSelected)
	{
		if (omniseeker == null)
		{
			return;
		}
		if (!isSelected && Player.instance.toolbar.selectedInfo == this)
		{
			return;
		}
		if (lastRefreshFrame == Time.frameCount)
		{
			return;
		}
		lastRefreshFrame = Time.frameCount;
		omniseeker.Refresh(isSelected);
	}
}
