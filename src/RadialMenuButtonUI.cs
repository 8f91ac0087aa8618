/*
 * Positions and styles one wedge of a radial menu. SetPositionInCircle sizes and rotates the ring
 * images for the wedge's slot, and Set fills in the icon and name. Hover and selection are shown
 * through two separate canvas groups, so both can be visible at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Events;

public class RadialMenuButtonUI : MonoBehaviour
{
	[SerializeField]
	private Image ringSection;
	[SerializeField]
	private Image ringSectionSelected;
	[SerializeField]
	private Image ringSectionHovering;
	/// <summary>
	/// Gap between wedges as a fraction of the full circle; one gap is taken per wedge.
	/// </summary>
	private float arcSpacing = 0.025f;

	[SerializeField]
	private CanvasGroup selectedGroup;
	[SerializeField]
	private CanvasGroup hoveringGroup;

	[SerializeField]
	private Transform iconPivot;

	[SerializeField]
	private Image resourceIcon;
	[SerializeField]
	private TextMeshProUGUI resourceName;

	private bool _isHighlighted;
	public bool isHighlighted
	{
		get
		{
			return _isHighlighted;
		}
	}

	public void SetPositionInCircle(int positionInCircle, int numSpotsInCircle)
	{
		// For 4 spots: (1 - 0.025*4)/4 = 0.225 of the ring per wedge, and 90 degrees per slot.
		float fillAmount = (1 - (arcSpacing * numSpotsInCircle)) / numSpotsInCircle;
		float rotationAmount = 360f / numSpotsInCircle;
		ringSection.fillAmount = Mathf.Clamp01(fillAmount);
		ringSectionSelected.fillAmount = Mathf.Clamp01(fillAmount);
		ringSectionHovering.fillAmount = Mathf.Clamp01(fillAmount);

		// Turns the section back by half a gap (180 * 0.025 = 4.5 degrees of the 9-degree gap), so
		// the gaps fall evenly on both sides of the wedge.
		ringSection.transform.localRotation = Quaternion.Euler(Vector3.back * 180f * arcSpacing);

		// For slot 1 of 4, the button turns back 45 degrees and the icon pivot turns back a
		// further 45, 90 in total. The icon turns 90 forward, so it stays upright in every slot.
		float zRot = rotationAmount * positionInCircle - rotationAmount / 2f;
		iconPivot.localRotation = Quaternion.Euler(Vector3.back * rotationAmount / 2f);
		transform.localRotation = Quaternion.Euler(Vector3.back * zRot);
		resourceIcon.transform.localRotation = Quaternion.Euler(Vector3.forward * rotationAmount * positionInCircle);
	}

	public void Set(NamedSprite imageData)
	{
		resourceIcon.sprite = imageData.sprite;
		resourceName.text = imageData.displayName;
	}

	public void Set(ResourceInfo info)
	{
		resourceIcon.sprite = info.sprite;
		resourceName.text = info.displayName;
	}

	public void Highlight()
	{
		resourceIcon.transform.localScale = Vector3.one * 1.1f;
		hoveringGroup.alpha = 1f;

		_isHighlighted = true;
	}

	public void UnHighlight()
	{
		resourceIcon.transform.localScale = Vector3.one;
		hoveringGroup.alpha = 0f;

		_isHighlighted = false;
	}

	public void Select()
	{
		selectedGroup.alpha = 1f;
	}

	public void Deselect()
	{
		selectedGroup.alpha = 0f;
	}
}
