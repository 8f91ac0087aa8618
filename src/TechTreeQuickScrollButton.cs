/*
 * Buttons that jump the tech tree view to a production terminal's section. A single static
 * selection is shared by every instance: selecting a button restores the previous one's idle
 * colours and gives this one the selected colours. A null config makes a mystery button that shows
 * "???" in unknown colours, ignores hover and clicks, and returns false from CanSelect. A real
 * button shows its config's colours when idle and hover colours while the pointer is over it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TechTreeQuickScrollButton : MouseInteraction
{
	public bool IsSelected
	{
		get
		{
			return TechTreeQuickScrollButton.selectedButton == this;
		}
	}

	public ProdTerminalConfig ProdTerminalConfig
	{
		get
		{
			return this.ptConfig;
		}
	}

	public static TechTreeQuickScrollButton SelectedButton
	{
		get
		{
			return TechTreeQuickScrollButton.selectedButton;
		}
	}

	public void InitButton(ProdTerminalConfig ptConfig_, TechTreeUI techTreeUI_, bool selectOnStart)
	{
		this.techTreeUI = techTreeUI_;
		this.ptConfig = ptConfig_;
		this.isMysteryPt = (ptConfig_ == null);
		// The "???" placeholder is also passed through translation.
		this.productionTerminalName.text = LocsUtility.TranslateString(this.isMysteryPt ? "???" : this.ptConfig.displayName, null);
		this.productionTerminalPT.color = (this.isMysteryPt ? this.unknownTextColor : this.validTextColor);
		this.productionTerminalName.color = (this.isMysteryPt ? this.unknownTextColor : this.validTextColor);
		// Outline and interior take the config's own colours, while the texts use validTextColor.
		this.outline.color = (this.isMysteryPt ? this.unknownOutlineColor : ptConfig_.TechTreeButtonOutline);
		this.interior.color = (this.isMysteryPt ? this.unknownInteriorColor : ptConfig_.TechTreeButtonBackground);
		// selectOnStart selects the button without scrolling.
		if (selectOnStart)
		{
			this.SelectButton(false);
		}
	}

	/// <summary>
	/// True when any tier configuration of the terminal unlocks researchTier; false for a mystery
	/// button.
	/// </summary>
	public bool DoesIncludeResearchTier(TechTreeState.ResearchTier researchTier)
	{
		if (this.ptConfig != null)
		{
			foreach (GatedDoorConfiguration gatedDoorConfiguration in this.ptConfig.tiers)
			{
				if (gatedDoorConfiguration.unlockedTier == researchTier)
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool CanSelect()
	{
		return !this.isMysteryPt;
	}

	/// <summary>
	/// Scrolls only when asked, so a selection made at start leaves the view where it is.
	/// Reselecting the current button deselects it and then reapplies the selected colours.
	/// </summary>
	public void SelectButton(bool scrollToTier)
	{
		if (TechTreeQuickScrollButton.selectedButton != null)
		{
			TechTreeQuickScrollButton.selectedButton.DeselectButton();
		}
		TechTreeQuickScrollButton.selectedButton = this;
		this.outline.color = this.selectedOutlineColor;
		this.interior.color = this.selectedInteriorColor;
		this.productionTerminalPT.color = this.selectedTextColor;
		this.productionTerminalName.color = this.selectedTextColor;
		if (scrollToTier)
		{
			this.techTreeUI.ScrollToProductionTerminal(this.ptConfig);
		}
	}

	/// <summary>
	/// Restores the idle colours set by InitButton; the caller keeps the selection field up to
	/// date.
	/// </summary>
	private void DeselectButton()
	{
		this.productionTerminalPT.color = (this.isMysteryPt ? this.unknownTextColor : this.validTextColor);
		this.productionTerminalName.color = (this.isMysteryPt ? this.unknownTextColor : this.validTextColor);
		this.outline.color = (this.isMysteryPt ? this.unknownOutlineColor : this.ptConfig.TechTreeButtonOutline);
		this.interior.color = (this.isMysteryPt ? this.unknownInteriorColor : this.ptConfig.TechTreeButtonBackground);
	}

	/// <summary>
	/// Hover colours apply only to unselected, non-mystery buttons, so hovering never overrides the
	/// selected look.
	/// </summary>
	public override void OnPointerEnter(PointerEventData eventData)
	{
		if (TechTreeQuickScrollButton.selectedButton != this && !this.isMysteryPt)
		{
			this.outline.color = this.hoveredOutlineColor;
			this.interior.color = this.hoveredInteriorColor;
			this.productionTerminalPT.color = this.hoveredTextColor;
			this.productionTerminalName.color = this.hoveredTextColor;
		}
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
		if (TechTreeQuickScrollButton.selectedButton != this && !this.isMysteryPt)
		{
			this.DeselectButton();
		}
	}

	/// <summary>
	/// A click selects this button and scrolls to its terminal; clicks on the selected button or on
	/// a mystery button do nothing.
	/// </summary>
	public override void OnPointerClick(PointerEventData eventData)
	{
		if (TechTreeQuickScrollButton.selectedButton != this && !this.isMysteryPt)
		{
			this.SelectButton(true);
		}
	}

	/// <summary>
	/// The one selected button across all instances; null until the first selection.
	/// </summary>
	private static TechTreeQuickScrollButton selectedButton;

	private const string MYSTERY_PT_STRING = "???";

	[SerializeField]
	private TextMeshProUGUI productionTerminalPT;

	[SerializeField]
	private TextMeshProUGUI productionTerminalName;

	[SerializeField]
	private Image outline;

	[SerializeField]
	private Image interior;

	[Header("Button Colors")]
	[SerializeField]
	private Color unknownOutlineColor;

	[SerializeField]
	private Color unknownInteriorColor;

	[SerializeField]
	private Color unknownTextColor;

	[Space(10f)]
	[SerializeField]
	private Color hoveredOutlineColor;

	[SerializeField]
	private Color hoveredInteriorColor;

	[SerializeField]
	private Color hoveredTextColor;

	[Space(10f)]
	[SerializeField]
	private Color selectedOutlineColor;

	[SerializeField]
	private Color selectedInteriorColor;

	[SerializeField]
	private Color selectedTextColor;

	[Space(10f)]
	[SerializeField]
	private Color validTextColor;

	private bool isMysteryPt;

	private TechTreeUI techTreeUI;

	private ProdTerminalConfig ptConfig;
}
