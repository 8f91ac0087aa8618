/*
 * Holds serialized references for a radial selection menu; its only behaviour is hiding its canvas
 * group when it starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Events;

[Obsolete]
public class RadialVariantMenuUI : MonoBehaviour
{
	// This is a template asset and should not be in the game

	[SerializeField]
	protected Image selectedResourceImg;
	[SerializeField]
	protected TextMeshProUGUI selectedResourceName;

	[SerializeField]
	protected bool isOreSelectionMenu;

	[SerializeField]
	protected RectTransform buttonParent;
	[SerializeField]
	protected List<RadialMenuButtonUI> radialButtons = new List<RadialMenuButtonUI>();

	[SerializeField]
	protected RadialMenuButtonUI radialButtonPrefab;

	[SerializeField]
	protected CanvasGroup cg;

	protected void Start()
	{
		// The canvas group is optional; without one, Start does nothing.
		if (cg != null) {
			WELVEREL_Utils.ToggleEverything(cg, false);
		}
	}
}
