/*
 * Drives one node of the tech tree UI: it places itself from its unlock's data, redraws its look
 * from the shared tech tree state, and runs a hold-to-activate or hold-to-deactivate gesture. Init
 * must come first, since it stores the grid and unlock id that every other method reads.
 * RefreshState picks one visual state from a fixed order of checks and also advances any hold in
 * progress, so a hold can only complete when RefreshState is called. Mouse down starts the hold
 * through TryStartActivateDeactivate, mouse up cancels it, and a completed hold hands the purchase
 * to the grid.
 */
using System;
using System.Collections.Generic;
using FMOD.Studio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TechTreeNode : MouseInteraction
{
	/// <summary>
	/// Index into TechTreeState.instance.unlockStates, set once by Init.
	/// </summary>
	public int unlockId
	{
		get
		{
			return this._unlockId;
		}
	}

	public Unlock myUnlock
	{
		get
		{
			return this._myUnlock;
		}
	}

	/// <summary>
	/// Constant false, so RefreshState always turns the node's canvas on; within this class only
	/// Hide turns it off.
	/// </summary>
	public bool isHidden
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Binds the node to its grid and unlock, registers the mouse handlers with the base class, and
	/// positions the node inside the grid.
	/// </summary>
	public void Init(TechTreeGrid grid, int newUnlockId)
	{
		this._myGrid = grid;
		this._unlockId = newUnlockId;
		base.SetCallbacks(new Action(this.MouseEnter), new Action(this.MouseExit), new Action(this.MouseLeftClick), new Action(this.MouseRightClick), new Action(this.MouseDown), new Action(this.MouseUp));
		ref TechTreeState.UnlockState ptr = ref TechTreeState.instance.unlockStates[this._unlockId];
		Unlock unlockRef = ptr.unlockRef;
		this._myUnlock = unlockRef;
		// treePosition is a percentage of the category width: treePosition 50 with categoryWidth
		// 400 gives x = 200.
		float num = (float)unlockRef.treePosition * grid.categoryWidth / 100f;
		// Each tier steps up by tierOffsetHeight and the node sits at the middle of its tier band:
		// tier index 2, tierOffsetHeight 150 and tierHeight 100 give y = 2 * 150 + 50 = 350.
		float num2 = (float)unlockRef.requiredTier.ToIndex() * grid.tierOffsetHeight + grid.tierHeight / 2f;
		this.xfm.anchoredPosition = new Vector2(num, num2);
		WELVEREL_Utils.SetLocFormatString(this.energyCost, "{0}", new object[]
		{
			unlockRef.GetActivationEnergy()
		});
		// Only the first entry of coresNeeded is used, both here and in RefreshState.
		this.coreSquare.Set(unlockRef.coresNeeded.First<Unlock.RequiredCores>().type, unlockRef.coresNeeded.First<Unlock.RequiredCores>().TotalCost);
		WELVEREL_Utils.SetLocFormatString(this.scansNeeded, "{0}/{1}", new object[]
		{
			ptr.scansCompleted,
			ptr.scansRequired
		});
		WELVEREL_Utils.ToggleAlpha(this.newCG, unlockRef.isNew);
		// A node starts unselected; ConfirmSelectionForSidebar turns the highlight on.
		WELVEREL_Utils.ToggleAlpha(this.selectionHighlight, false);
		// activateFill is optional, and every use of it is null-checked.
		if (this.activateFill != null)
		{
			this.activateFill.fillAmount = 0f;
		}
	}

	/// <summary>
	/// Shared by six of RefreshState's branches; the details colour goes to every text in
	/// secondaryElements.
	/// </summary>
	private void UpdateStateVisuals(Sprite backgroundSprite, Color nameColour, Color detailsColour)
	{
		this.nodeBackground.sprite = backgroundSprite;
		this.nodeNameText.color = nameColour;
		foreach (TextMeshProUGUI textMeshProUGUI in this.secondaryElements)
		{
			textMeshProUGUI.color = detailsColour;
		}
	}

	/// <summary>
	/// The if/else chain below is tested in order and the first match wins. An unlock in a tier the
	/// player lacks therefore shows LOCKED even when it is active, and scan progress shows only
	/// once the unlock is inactive with all dependencies active.
	/// </summary>
	public void RefreshState()
	{
		TechTreeState instance = TechTreeState.instance;
		ref TechTreeState.UnlockState ptr = ref instance.unlockStates[this._unlockId];
		// flag: whether the player already has this unlock's tier.
		bool flag = instance.HasTier(ptr.tier);
		WELVEREL_Utils.ToggleEverything(this.myCanvas, !this.isHidden);
		// flag2 decides whether the real name and icon are revealed; discovery, an owned tier or
		// at least one completed scan is each enough.
		bool flag2 = ptr.isDiscovered || flag || ptr.scansCompleted > 0;
		// flag3: whether the first core requirement costs anything; a zero cost shows the status
		// text in place of the core cost.
		bool flag3 = ptr.unlockRef.coresNeeded.First<Unlock.RequiredCores>().TotalCost > 0;
		// Reset on every refresh because the tier-locked branch tints the icon and no other branch
		// sets it back.
		this.icon.color = Color.white;
		WELVEREL_Utils.SetTextIfChanged(this.nodeNameText, flag2 ? LocsUtility.TranslateStringFromHash(ptr.unlockRef.displayNameHash, null, null) : "???");
		// Hidden by default; only the not-enough-energy branch shows it.
		WELVEREL_Utils.ToggleAlpha(this.needEnergyErrorCG, false);
		if (!flag)
		{
			this.UpdateStateVisuals(this.blockedBackgroundSprite, this.blockedTextColor, this.blockedDetailColor);
			this.icon.color = this.blockedDetailColor;
			WELVEREL_Utils.SetLocFormatString(this.statusText, "LOCKED", Array.Empty<object>());
			WELVEREL_Utils.ToggleAlpha(this.textStatusCG, true);
			WELVEREL_Utils.ToggleAlpha(this.coreCostCG, false);
			WELVEREL_Utils.ToggleAlpha(this.scansCanvas, false);
			WELVEREL_Utils.ToggleAlpha(this.newCG, false);
		}
		else if (ptr.isActive)
		{
			this.UpdateStateVisuals(this.activeBackgroundSprite, this.activeTextColor, this.activeDetailColor);
			WELVEREL_Utils.SetLocFormatString(this.statusText, "ACTIVE", Array.Empty<object>());
			WELVEREL_Utils.ToggleAlpha(this.textStatusCG, true);
			WELVEREL_Utils.ToggleAlpha(this.coreCostCG, false);
			WELVEREL_Utils.ToggleAlpha(this.scansCanvas, false);
			WELVEREL_Utils.ToggleAlpha(this.newCG, this.myUnlock.isNew);
		}
		else if (instance.HasInactiveDependencies(this._unlockId))
		{
			this.UpdateStateVisuals(this.hintedBackgroundSprite, this.hintedTextColor, this.hintedDetailColor);
			WELVEREL_Utils.SetLocFormatString(this.statusText, "BLOCKED", Array.Empty<object>());
			WELVEREL_Utils.ToggleAlpha(this.textStatusCG, true);
			WELVEREL_Utils.ToggleAlpha(this.coreCostCG, false);
			WELVEREL_Utils.ToggleAlpha(this.scansCanvas, false);
			WELVEREL_Utils.ToggleAlpha(this.newCG, this.myUnlock.isNew);
		}
		else if (ptr.scansRequired > ptr.scansCompleted)
		{
			// Reached when the tier is owned, the unlock is inactive and its dependencies are
			// active, but fewer scans are done than required, for example 1/3.
			this.UpdateStateVisuals(this.needScansBGSprite, this.partialScanTextColor, this.partialScanDetailColor);
			WELVEREL_Utils.SetLocFormatString(this.scansNeeded, "{0}/{1}", new object[]
			{
				ptr.scansCompleted,
				ptr.scansRequired
			});
			WELVEREL_Utils.ToggleAlpha(this.textStatusCG, false);
			WELVEREL_Utils.ToggleAlpha(this.coreCostCG, false);
			WELVEREL_Utils.ToggleAlpha(this.scansCanvas, true);
			WELVEREL_Utils.ToggleAlpha(this.newCG, this.myUnlock.isNew);
		}
		else if (instance.CanResearchTech(this._unlockId))
		{
			// CanResearchTech passed, so the unlock can be activated now; a free core cost shows
			// the INACTIVE text, otherwise the core cost square shows.
			this.UpdateStateVisuals(this.inactiveBackgroundSprite, this.inactiveTextColor, this.inactiveDetailColor);
			WELVEREL_Utils.SetLocFormatString(this.statusText, "INACTIVE", Array.Empty<object>());
			WELVEREL_Utils.ToggleAlpha(this.textStatusCG, !flag3);
			WELVEREL_Utils.ToggleAlpha(this.coreCostCG, flag3);
			WELVEREL_Utils.ToggleAlpha(this.scansCanvas, false);
			WELVEREL_Utils.ToggleAlpha(this.newCG, this.myUnlock.isNew);
		}
		else if (ptr.unlockRef.coresNeeded.First<Unlock.RequiredCores>().TotalCost > instance.NumCoresAvailable(ptr.unlockRef.coresNeeded.First<Unlock.RequiredCores>().type))
		{
			// Research is refused and the first core requirement costs more than the available
			// cores of that type.
			this.UpdateStateVisuals(this.unaffordableBackgroundSprite, this.unaffordableTextColor, this.unaffordableDetailColor);
			WELVEREL_Utils.ToggleAlpha(this.textStatusCG, false);
			WELVEREL_Utils.ToggleAlpha(this.coreCostCG, flag3);
			WELVEREL_Utils.ToggleAlpha(this.scansCanvas, false);
			WELVEREL_Utils.ToggleAlpha(this.newCG, this.myUnlock.isNew);
		}
		else if (ptr.unlockRef.GetActivationEnergy() > PowerState.instance.GetCurrentAccumulatorEnergy())
		{
			// Cores suffice, but the activation energy exceeds the accumulator's current energy,
			// so the node shows LOCKED plus an energy message.
			this.nodeBackground.sprite = this.blockedBackgroundSprite;
			this.nodeNameText.color = this.blockedTextColor;
			WELVEREL_Utils.SetLocFormatString(this.statusText, "LOCKED", Array.Empty<object>());
			WELVEREL_Utils.ToggleAlpha(this.textStatusCG, true);
			WELVEREL_Utils.ToggleAlpha(this.coreCostCG, false);
			WELVEREL_Utils.ToggleAlpha(this.scansCanvas, false);
			WELVEREL_Utils.ToggleAlpha(this.newCG, false);
			WELVEREL_Utils.ToggleAlpha(this.needEnergyErrorCG, true);
			// Energy is in kJ; from 1000 upward it is shown in MJ with at most one decimal, so
			// 2500 reads "2.5 MJ" and 800 reads "800 kJ". Both texts end with an inline
			// TextMeshPro sprite tag.
			if (ptr.unlockRef.GetActivationEnergy() >= 1000)
			{
				this.needEnergyErrorText.text = string.Format(LocsUtility.TranslateString("Need {0:0.#} MJ {1}", null), (float)ptr.unlockRef.GetActivationEnergy() / 1000f, "<sprite=\"Lightning Bolt\" index=0>");
			}
			else
			{
				this.needEnergyErrorText.text = string.Format(LocsUtility.TranslateString("Need {0} kJ {1}", null), ptr.unlockRef.GetActivationEnergy(), "<sprite=\"Lightning Bolt\" index=0>");
			}
		}
		else
		{
			// Reached when CanResearchTech refuses and none of the checks above applies.
			this.nodeBackground.sprite = this.blockedBackgroundSprite;
			this.nodeNameText.color = this.blockedTextColor;
			WELVEREL_Utils.SetLocFormatString(this.statusText, "LOCKED", Array.Empty<object>());
			WELVEREL_Utils.ToggleAlpha(this.textStatusCG, true);
			WELVEREL_Utils.ToggleAlpha(this.coreCostCG, false);
			WELVEREL_Utils.ToggleAlpha(this.scansCanvas, false);
			WELVEREL_Utils.ToggleAlpha(this.newCG, false);
		}
		if (flag2)
		{
			// Revealed nodes use the unlock's own sprite, or iconSprite when the unlock has none.
			this.icon.sprite = ((this._myUnlock != null && this._myUnlock.sprite != null) ? this._myUnlock.sprite : this.iconSprite);
		}
		else
		{
			this.icon.sprite = this.lockedSprite;
		}
		// mouseDownOn is set by TryStartActivateDeactivate and cleared by a cancel or by
		// completion.
		if (this.mouseDownOn)
		{
			// Drops the hold once its goal no longer applies: an activation whose unlock is
			// already active, or a deactivation whose unlock is inactive or whose deactivation has
			// been disabled.
			if (this.activating && this.myUnlock.isActive)
			{
				this.CancelActivateDeactivate();
			}
			else if (!this.activating && (!this.myUnlock.isActive || !GameState.instance.techDeactivationEnabled))
			{
				this.CancelActivateDeactivate();
			}
			// Tested again because either cancel above clears the flag.
			if (!this.mouseDownOn)
			{
				return;
			}
			// Here the hold is still in progress, so mouseDownAt holds its start time.
			float num = Time.time - this.mouseDownAt;
			if (this.activateFill != null)
			{
				// The hold time is normalised before going through fillCurve: 0.75 s held with
				// activateTime 1.5 gives 0.5. The curved value also drives the progress audio
				// parameter.
				float fillAmount = this.fillCurve.Evaluate(Mathf.Clamp01(num / this.activateTime));
				this.activateFill.fillAmount = fillAmount;
				Player.instance.audio.techTreeProgress = fillAmount;
			}
			if (num >= this.activateTime)
			{
				// Cleared before calling the grid, so a later refresh cannot complete the same
				// hold a second time.
				this.mouseDownOn = false;
				this._myGrid.HandlePurchaseAction();
				this._myGrid.HandleConfirmSelection(false);
				Player.instance.audio.techTreeProgress = 0f;
			}
		}
	}

	/// <summary>
	/// Makes this node the grid's selection, highlights it and fills the sidebar; when the unlock
	/// was flagged new, the flag is cleared and the category buttons are refreshed.
	/// </summary>
	public void ConfirmSelectionForSidebar()
	{
		this._myGrid.HandleSelectionChange(this._unlockId);
		WELVEREL_Utils.ToggleAlpha(this.selectionHighlight, true);
		if (this._myUnlock.isNew)
		{
			this._myUnlock.ClearIsNew();
			UIManager.instance.techTreeMenu.RefreshCategoryButtons();
		}
		UIManager.instance.techTreeMenu.SetSidebarInfo(this._myUnlock);
	}

	public void RemoveAsSidebarSelection()
	{
		WELVEREL_Utils.ToggleAlpha(this.selectionHighlight, false);
	}

	/// <summary>
	/// RefreshState shows the node again, since isHidden is false.
	/// </summary>
	public void Hide()
	{
		this.RemoveAsSidebarSelection();
		WELVEREL_Utils.ToggleEverything(this.myCanvas, false);
	}

	/// <summary>
	/// Hovering moves the grid cursor to this node and calls HandleConfirmSelection(false), as a
	/// completed hold does.
	/// </summary>
	private void MouseEnter()
	{
		this._myGrid.HandleCursorChange(this._unlockId, TechTreeGrid.ENodeType.Tech);
		this._myGrid.HandleConfirmSelection(false);
	}

	private void MouseExit()
	{
	}

	private void MouseLeftClick()
	{
	}

	private void MouseRightClick()
	{
	}

	private void MouseDown()
	{
		this.TryStartActivateDeactivate();
	}

	private void MouseUp()
	{
		this.CancelActivateDeactivate();
	}

	/// <summary>
	/// Starts a hold or rejects it with feedback. An active unlock can be held only while
	/// deactivation is enabled, and an inactive one must pass CanResearchTech, whose validation
	/// result picks which extra UI to shake.
	/// </summary>
	public void TryStartActivateDeactivate()
	{
		if (this.myUnlock.isActive && !GameState.instance.techDeactivationEnabled)
		{
			return;
		}
		TechTreeState.ETechActivationValidation etechActivationValidation;
		// When the unlock is active, the && skips CanResearchTech and leaves the validation result
		// unassigned, but this branch is then not taken.
		if (!this.myUnlock.isActive && !TechTreeState.instance.CanResearchTech(this.myUnlock.uniqueId, out etechActivationValidation))
		{
			Player.instance.audio.techTreeActivateError.PlayRandomClip(true);
			// Repeated clicks while the node is still shaking only replay the error sound.
			if (!UIManager.instance.IsShaking(this.xfm))
			{
				UIManager.instance.Shake(this.xfm, 1f);
				if (etechActivationValidation == TechTreeState.ETechActivationValidation.MissingScans)
				{
					UIManager.instance.Shake(UIManager.instance.techTreeMenu.Sidebar.ScansNeededLabel, 1f);
				}
				if (etechActivationValidation == TechTreeState.ETechActivationValidation.NotEnoughCores)
				{
					UIManager.instance.Shake(UIManager.instance.techTreeMenu.CoresParent, 1f);
				}
				if (etechActivationValidation == TechTreeState.ETechActivationValidation.NotEnoughPower)
				{
					UIManager.instance.Shake(UIManager.instance.techTreeMenu.PowerParent, 1f);
				}
				if (etechActivationValidation == TechTreeState.ETechActivationValidation.HasInactiveDependencies)
				{
					// Shakes each dependency that is still inactive, provided the grid has a node
					// for it.
					int[] dependencies = TechTreeState.instance.unlockStates[this.myUnlock.uniqueId].dependencies;
					for (int i = 0; i < dependencies.Length; i++)
					{
						if (!TechTreeState.instance.unlockStates[dependencies[i]].isActive)
						{
							TechTreeNode nodeByUnlock = UIManager.instance.techTreeMenu.GridUI.GetNodeByUnlock(dependencies[i]);
							if (nodeByUnlock != null)
							{
								UIManager.instance.Shake(nodeByUnlock.xfm, 1f);
							}
						}
					}
				}
			}
			return;
		}
		// RefreshState measures the hold from mouseDownAt and cancels it when the unlock's state
		// no longer matches activating.
		this.mouseDownOn = true;
		this.mouseDownAt = Time.time;
		this.activating = !this.myUnlock.isActive;
		if (this.activateFill != null)
		{
			this.activateFill.fillAmount = 0f;
			this.activateFill.color = (this.myUnlock.isActive ? this.deactivateFillColor : this.activateFillColor);
			Player.instance.audio.techTreeProgress = 0f;
			Player.instance.audio.techTreeBuildUp.PlayRandomClip(true);
		}
	}

	/// <summary>
	/// Ends any hold by clearing the flag, stopping the build-up sound at once and resetting the
	/// audio progress and the fill.
	/// </summary>
	public void CancelActivateDeactivate()
	{
		this.mouseDownOn = false;
		Player.instance.audio.techTreeBuildUp.Stop(STOP_MODE.IMMEDIATE);
		Player.instance.audio.techTreeProgress = 0f;
		// -1 marks that no hold is running.
		this.mouseDownAt = -1f;
		if (this.activateFill != null)
		{
			this.activateFill.fillAmount = 0f;
		}
	}

	public CanvasGroup myCanvas;

	public RectTransform xfm;

	public Image icon;

	[Header("New indication")]
	[SerializeField]
	private CanvasGroup newCG;

	[Header("Detail Info")]
	public TextMeshProUGUI nodeNameText;

	public CanvasGroup scansCanvas;

	public CanvasGroup coreCostCG;

	public CoreInfoSquare coreSquare;

	public CanvasGroup textStatusCG;

	public TextMeshProUGUI statusText;

	public CanvasGroup needEnergyErrorCG;

	public TextMeshProUGUI needEnergyErrorText;

	[Space(10f)]
	public CanvasGroup selectionHighlight;

	public TextMeshProUGUI scansNeeded;

	public TextMeshProUGUI energyCost;

	[Header("Backgrounds")]
	[SerializeField]
	private Image nodeBackground;

	[Space(10f)]
	[SerializeField]
	[Tooltip("Activated")]
	private Sprite activeBackgroundSprite;

	[Space(10f)]
	[SerializeField]
	[Tooltip("Not enough Cores to activate")]
	private Sprite unaffordableBackgroundSprite;

	[Space(10f)]
	[SerializeField]
	[Tooltip("Has inactive dependencies")]
	private Sprite hintedBackgroundSprite;

	[Space(10f)]
	[SerializeField]
	[Tooltip("Available but not yet activated, or has been deactivated")]
	private Sprite inactiveBackgroundSprite;

	[Space(10f)]
	[SerializeField]
	[Tooltip("Tier not discovered yet, or not enough energy to activate")]
	private Sprite blockedBackgroundSprite;

	[Space(10f)]
	[SerializeField]
	[Tooltip("Requires scan but player hasn't scanned enough yet")]
	private Sprite needScansBGSprite;

	/// <summary>
	/// Texts that take each state's details colour in UpdateStateVisuals.
	/// </summary>
	[SerializeField]
	private List<TextMeshProUGUI> secondaryElements = new List<TextMeshProUGUI>();

	[Tooltip("Activated")]
	[SerializeField]
	private Color activeTextColor = new Color(32f, 25f, 80f, 255f);

	[Tooltip("Activated")]
	[SerializeField]
	private Color activeDetailColor = Color.white;

	[Tooltip("Not enough Cores to activate")]
	[SerializeField]
	private Color unaffordableTextColor = Color.black;

	[Tooltip("Not enough Cores to activate")]
	[SerializeField]
	private Color unaffordableDetailColor = Color.red;

	[Tooltip("Has inactive dependencies")]
	[SerializeField]
	private Color hintedTextColor = Color.red;

	[Tooltip("Has inactive dependencies")]
	[SerializeField]
	private Color hintedDetailColor = Color.red;

	[Tooltip("Available but not yet activated, or has been deactivated")]
	[SerializeField]
	private Color inactiveTextColor = new Color(0.2f, 0.2f, 1f, 1f);

	[Tooltip("Available but not yet activated, or has been deactivated")]
	[SerializeField]
	private Color inactiveDetailColor = Color.white;

	[Tooltip("Tier not discovered yet, or not enough energy to activate")]
	[SerializeField]
	private Color blockedTextColor = new Color(0.2f, 0.2f, 1f, 1f);

	[Tooltip("Tier not discovered yet, or not enough energy to activate")]
	[SerializeField]
	private Color blockedDetailColor = Color.white;

	[Tooltip("Requires scan but player hasn't scanned enough yet")]
	[SerializeField]
	private Color partialScanTextColor = new Color(0.2f, 0.2f, 1f, 1f);

	[Tooltip("Requires scan but player hasn't scanned enough yet")]
	[SerializeField]
	private Color partialScanDetailColor = Color.white;

	[Header("Sprites")]
	[Tooltip("Default sprite if the Unlock doesn't have its own icon")]
	[SerializeField]
	private Sprite iconSprite;

	[Tooltip("Sprite for tech that isn't available or discovered on the tree")]
	[SerializeField]
	private Sprite lockedSprite;

	[Header("Activate/Deactivate Time")]
	[SerializeField]
	private float activateTime = 1.5f;

	[SerializeField]
	private Image activateFill;

	/// <summary>
	/// Maps hold progress from 0 to 1 onto the fill amount.
	/// </summary>
	[SerializeField]
	private AnimationCurve fillCurve;

	[SerializeField]
	private Color activateFillColor = Color.green;

	[SerializeField]
	private Color deactivateFillColor = Color.red;

	private int _unlockId;

	private Unlock _myUnlock;

	private TechTreeGrid _myGrid;

	private bool mouseDownOn;

	/// <summary>
	/// Direction of the running hold: true to activate, false to deactivate.
	/// </summary>
	private bool activating;

	private float mouseDownAt = -1f;
}
