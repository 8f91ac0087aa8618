/*
 * Lets the player swap a group of placed machines for another option from the same replace group.
 * Each frame, OnUpdate sorts the aimed machine into an EState. After OnPress moves the tool to
 * Active, UpdateActive grows a box from the starting machine to the aimed point and gathers the
 * machines inside it that pass CanReplaceMachine. Scroll or hotbar input cycles the chosen option,
 * which is remembered per replace group in a dictionary keyed by the group's instance ID, and
 * ChangeSummary is rebuilt from it. A second press sends a ReplaceAction with the IDs of the
 * gathered machines whose current type differs from the chosen option.
 */
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

public class ReplaceTool : Equipment
{
	/// <summary>
	/// Key into _cachedReplacedIndicesPerReplaceGroup. It needs a valid _startingMachine, because
	/// CurrentReplaceGroup reads that machine's builder info.
	/// </summary>
	private int _currentReplaceGroupId
	{
		get
		{
			return this.CurrentReplaceGroup.GetInstanceID();
		}
	}

	/// <summary>
	/// One instance is kept for the tool's lifetime; UpdateSummaryOutput and UpdateSummaryInput
	/// overwrite its fields in place.
	/// </summary>
	public ReplaceTool.ChangeState ChangeSummary { get; private set; } = new ReplaceTool.ChangeState();

	public static bool IsSelected
	{
		get
		{
			// Returns false before the player exists; otherwise true only when the toolbar's
			// selected resource is a ReplaceToolInfo.
			return !(Player.instance == null) && Player.instance.toolbar.selectedEquippableResource is ReplaceToolInfo;
		}
	}

	public static bool IsSelectedAndActive
	{
		get
		{
			return ReplaceTool.IsSelected && ReplaceTool.SelectedInstance.IsHoldActive;
		}
	}

	public Bounds BoxBounds
	{
		get
		{
			return this._boxBounds;
		}
	}

	public ReplaceTool.EState State { get; private set; }

	public bool IsHoldActive
	{
		get
		{
			return this.State == ReplaceTool.EState.Active;
		}
	}

	public bool ShowSelectionMenu
	{
		get
		{
			// Verify is checked again each time, so the menu hides if the starting machine stops
			// verifying while Active.
			return this.IsHoldActive && this._startingMachine.Verify();
		}
	}

	public bool ShowButtonPrompts
	{
		get
		{
			return this.State == ReplaceTool.EState.OverValidMachine_HasReplacements || this.State == ReplaceTool.EState.Active;
		}
	}

	public bool IsOverValidMachine
	{
		get
		{
			return this.State == ReplaceTool.EState.OverValidMachine_HasReplacements;
		}
	}

	public ReplaceGroup CurrentReplaceGroup
	{
		get
		{
			return this._startingMachine.MyBuilderInfo.replaceGroup;
		}
	}

	public GenericMachineInstanceRef Machine
	{
		get
		{
			return this._startingMachine;
		}
	}

	public int SelectedReplacementIndex
	{
		get
		{
			// Throws if SetMachine never added an entry for the current group, so read this only
			// in OverValidMachine_HasReplacements or Active, the states SetMachine leads to.
			return this._cachedReplacedIndicesPerReplaceGroup[this._currentReplaceGroupId];
		}
	}

	public bool DoesBlockScrollInput
	{
		get
		{
			// True exactly while the option menu is visible, which is when ProcessInput turns
			// scroll input into option changes.
			return this.ShowSelectionMenu;
		}
	}

	public static ReplaceTool SelectedInstance
	{
		get
		{
			if (Player.instance != null)
			{
				ReplaceToolInfo replaceToolInfo = Player.instance.toolbar.selectedEquippableResource as ReplaceToolInfo;
				if (replaceToolInfo != null)
				{
					// Null when there is no player or the selected item is not a ReplaceToolInfo.
					return Player.instance.equipment.GetEquipment<ReplaceTool>(replaceToolInfo);
				}
			}
			return null;
		}
	}

	public void CancelReplaceMode()
	{
		// Entering Inactive runs SetState's reset: the idle sound stops and the starting machine
		// and selection are cleared.
		this.SetState(ReplaceTool.EState.Inactive);
	}

	/// <summary>
	/// Works as a two-press toggle: a press over a machine with options starts Active, and a press
	/// in Active performs the swap; other states only report an error or do nothing.
	/// </summary>
	public void OnPress()
	{
		if (Player.instance.builder.CurrentConstructionMode == PlayerBuilder.ConstructionMode.Deconstruction)
		{
			return;
		}
		if (this.State == ReplaceTool.EState.NotOverMachine)
		{
			return;
		}
		if (this.State == ReplaceTool.EState.OverNonReplaceableMachine)
		{
			this.ShowUseError(ReplaceTool.ERROR_NO_OPTIONS);
			return;
		}
		if (this.State == ReplaceTool.EState.OverValidMachine_NoReplacements)
		{
			this.ShowUseError(ReplaceTool.ERROR_NO_OPTIONS_YET);
			return;
		}
		if (this.State == ReplaceTool.EState.OverValidMachine_HasReplacements)
		{
			Player.instance.audio.replacerStart.PlayRandomClip(true);
			Player.instance.audio.replacerIdle.Play();
			this._eraseBoxStartingVoxel = Player.instance.builder.raycastHitPos;
			this.SetState(ReplaceTool.EState.Active);
			return;
		}
		if (this.State == ReplaceTool.EState.Active)
		{
			// Clearing the selection after sending means the next Active session starts empty;
			// returning to the hover state rather than Inactive keeps _startingMachine and the
			// remembered option.
			this.PerformReplaceOperation();
			this.SetState(ReplaceTool.EState.OverValidMachine_HasReplacements);
			this._machinesToReplace.Clear();
			return;
		}
		// Only Inactive reaches this line, the one state not handled above.
		Debug.LogWarning(string.Format("Replace tool - unhandled state on press: {0}", this.State), this);
	}

	/// <summary>
	/// Runs each frame while equipped; a hidden toolbar or any open menu freezes the tool in its
	/// current state.
	/// </summary>
	protected override void OnUpdate()
	{
		if (Player.instance.toolbar.IsToolbarHidden || (UIManager.instance != null && UIManager.instance.anyMenuOpen))
		{
			return;
		}
		if (Player.instance.builder.CurrentConstructionMode == PlayerBuilder.ConstructionMode.Deconstruction)
		{
			// In deconstruction mode the tool is cancelled only when its reference is valid but no
			// longer passes Verify; hover states and invalid references are left as they are.
			if (this.State != ReplaceTool.EState.Inactive && this.State != ReplaceTool.EState.NotOverMachine && this._startingMachine.IsValid() && !this._startingMachine.Verify())
			{
				this.SetState(ReplaceTool.EState.Inactive);
			}
			return;
		}
		if (!base.isActive)
		{
			// When already Inactive this call does nothing, so the reset runs once per
			// deactivation.
			this.SetState(ReplaceTool.EState.Inactive);
			return;
		}
		// Pauses for the replace frame and the two after it: a replace on frame 100 makes frames
		// 100 to 102 return here, and frame 103 resumes.
		if (Time.frameCount - this._frameReplaced <= 2)
		{
			return;
		}
		if (this.State == ReplaceTool.EState.Active)
		{
			this.UpdateActive();
		}
		else
		{
			GenericMachineInstanceRef targetInteractionMachineRef = Player.instance.builder.TargetInteractionMachineRef;
			// The hovered machine is classified again only when the aimed instance changes or the
			// remembered one stops verifying, so the option scan below does not repeat every
			// frame.
			if (targetInteractionMachineRef.instanceId != this._startingMachine.instanceId || !this._startingMachine.Verify())
			{
				this._startingMachine = targetInteractionMachineRef;
				if (!targetInteractionMachineRef.Verify())
				{
					this.SetState(ReplaceTool.EState.NotOverMachine);
				}
				else if (this.CanReplaceMachine(targetInteractionMachineRef))
				{
					bool hasReplacements = false;
					BuilderInfo myBuilderInfo = targetInteractionMachineRef.MyBuilderInfo;
					ReplaceGroup replaceGroup = myBuilderInfo.replaceGroup;
					ref GridInfo myGridInfo = ref targetInteractionMachineRef.MyGridInfo;
					// One option is enough if it is available to the player and differs from the
					// machine's current uniqueId and variation. With three options, where the
					// machine already matches option 0 and option 1 is unavailable, the loop stops
					// at i = 2.
					for (int i = 0; i < replaceGroup.Options.Length; i++)
					{
						ReplaceGroup.SwapInfo swapInfo;
						replaceGroup.GetSwapInfoForMachine(targetInteractionMachineRef, i, out swapInfo);
						if (swapInfo.IsAvailableToPlayer() && !swapInfo.DoesMatchMachine(myBuilderInfo.uniqueId, myGridInfo.variationIndex))
						{
							hasReplacements = true;
							break;
						}
					}
					if (hasReplacements)
					{
						// This is the only SetMachine call, so a group gets its cached index entry
						// only once a machine with a real alternative is hovered.
						this.SetMachine(targetInteractionMachineRef);
						this.SetState(ReplaceTool.EState.OverValidMachine_HasReplacements);
					}
					else
					{
						this.SetState(ReplaceTool.EState.OverValidMachine_NoReplacements);
					}
				}
				else
				{
					this.SetState(ReplaceTool.EState.OverNonReplaceableMachine);
				}
			}
		}
		if (this.ShowSelectionMenu)
		{
			this.ProcessInput();
		}
	}

	/// <summary>
	/// The first time a group is seen it is stored with option index 0; later visits reuse the
	/// stored index, so each group keeps its last choice.
	/// </summary>
	private void SetMachine(GenericMachineInstanceRef machineRef)
	{
		this._startingMachine = machineRef;
		int instanceID = this.CurrentReplaceGroup.GetInstanceID();
		if (!this._cachedReplacedIndicesPerReplaceGroup.ContainsKey(instanceID))
		{
			this._cachedReplacedIndicesPerReplaceGroup.Add(instanceID, 0);
		}
		this.UpdateSummaryOutput();
	}

	/// <summary>
	/// Rebuilds the box every frame, starting as a zero-size box at the starting machine's grid
	/// centre. It then covers the raw raycast hit when no valid machine is aimed at, the starting
	/// machine, and the aimed machine if that one is replaceable.
	/// </summary>
	private void UpdateActive()
	{
		GenericMachineInstanceRef targetInteractionMachineRef = Player.instance.builder.TargetInteractionMachineRef;
		this._boxBounds = new Bounds(this._startingMachine.MyGridInfo.Center, Vector3.zero);
		if (!targetInteractionMachineRef.IsValid())
		{
			this._boxBounds.Encapsulate(Player.instance.builder.raycastHitPos);
		}
		WELVEREL_Utils.EncapsulateMachine(ref this._boxBounds, this._startingMachine);
		if (this.CanReplaceMachine(targetInteractionMachineRef))
		{
			WELVEREL_Utils.EncapsulateMachine(ref this._boxBounds, targetInteractionMachineRef);
		}
		// Snapshot of the selection size from the previous frame, compared at the end to decide on
		// the summary refresh and the sounds.
		int count = this._machinesToReplace.Count;
		int passes = 0;
		int passStartCount;
		// Gathered machines can stick out of the box, and covering them grows it, which may take
		// in more machines. Queries therefore repeat until a pass leaves the count unchanged, with
		// a limit of 10 passes.
		do
		{
			passes++;
			passStartCount = this._machinesToReplace.Count;
			PlayerBuilder.GetEditableMachinesInRange(this._machinesToReplace, WELVEREL_Utils.GetVoxel(this._boxBounds.min), WELVEREL_Utils.GetVoxel(this._boxBounds.max), new Func<GenericMachineInstanceRef, bool>(this.CanReplaceMachine));
			foreach (GenericMachineInstanceRef genericMachineInstanceRef in this._machinesToReplace)
			{
				WELVEREL_Utils.EncapsulateMachine(ref this._boxBounds, genericMachineInstanceRef);
			}
		}
		while (passStartCount != this._machinesToReplace.Count && passes < 10);
		// One more query over the last-grown box; it adds anything new only when the loop stopped
		// at the 10-pass limit.
		PlayerBuilder.GetEditableMachinesInRange(this._machinesToReplace, WELVEREL_Utils.GetVoxel(this._boxBounds.min), WELVEREL_Utils.GetVoxel(this._boxBounds.max), new Func<GenericMachineInstanceRef, bool>(this.CanReplaceMachine));
		if (this._startingMachine.MyBuilderInfo.objectType == BuilderInfo.SnapObjectType.Floor)
		{
			// Applied after the queries, so the extra 0.1 height on floor pieces changes only the
			// bounds exposed through BoxBounds, not the selection.
			this._boxBounds.max += new Vector3(0f, 0.1f, 0f);
		}
		if (count != this._machinesToReplace.Count)
		{
			this.UpdateSummaryInput();
			// A previous count of 0 means the session's first gather, which plays no grow or
			// shrink sound; the summary is still rebuilt.
			if (count != 0)
			{
				if (this._machinesToReplace.Count < count)
				{
					Player.instance.audio.replacerDecreaseSelection.PlayRandomClip(true);
				}
				if (this._machinesToReplace.Count > count)
				{
					Player.instance.audio.replacerIncreaseSelection.PlayRandomClip(true);
				}
			}
		}
	}

	private void ProcessInput()
	{
		// Scrolling back and hotbar-right add 1, and the opposites subtract 1, so opposing inputs
		// cancel to 0 and two inputs in the same direction give ±2.
		int step = (InputHandler.instance.MouseScrollBackwards ? 1 : 0) + (InputHandler.instance.MouseScrollForward ? -1 : 0) + (InputHandler.instance.CycleHotbarRightPressed ? 1 : 0) + (InputHandler.instance.CycleHotbarLeftPressed ? -1 : 0);
		if (step != 0)
		{
			int selectedReplacementIndex = this.SelectedReplacementIndex;
			int newIndex = selectedReplacementIndex;
			ReplaceGroup currentReplaceGroup = this.CurrentReplaceGroup;
			// Tries up to Options.Length candidates, wrapping around, and stops at the first
			// option available to the player. Adding Length keeps step -1 non-negative: with 4
			// options, index 0 and i = 1 gives (0 - 1 + 4) % 4 = 3. If nothing is available and
			// step is ±1, the last candidate is the current index, so nothing changes.
			for (int i = 1; i <= currentReplaceGroup.Options.Length; i++)
			{
				newIndex = (selectedReplacementIndex + i * step + currentReplaceGroup.Options.Length) % currentReplaceGroup.Options.Length;
				ReplaceGroup.SwapInfo swapInfo;
				currentReplaceGroup.GetSwapInfoForMachine(this._startingMachine, newIndex, out swapInfo);
				if (swapInfo.IsAvailableToPlayer())
				{
					break;
				}
			}
			// Only a real change plays the sound, stores the new index for this group and rebuilds
			// both halves of the summary.
			if (selectedReplacementIndex != newIndex)
			{
				Player.instance.audio.replacerChangeSelection.PlayRandomClip(true);
				this._cachedReplacedIndicesPerReplaceGroup[this._currentReplaceGroupId] = newIndex;
				this.UpdateSummaryOutput();
				this.UpdateSummaryInput();
			}
		}
	}

	private void UpdateSummaryOutput()
	{
		this.ChangeSummary.OutputOption = this.CurrentReplaceGroup.Options[this.SelectedReplacementIndex];
	}

	/// <summary>
	/// Rebuilds the summary from scratch. Input counts the machines that will change, keyed by
	/// their current resource and variation. OutputCount totals the units of the chosen option, and
	/// OutputInInventory adds each distinct output resource's inventory count once, tracked through
	/// countedOutputIds.
	/// </summary>
	private void UpdateSummaryInput()
	{
		this.ChangeSummary.Input.Clear();
		this.ChangeSummary.OutputCount = 0;
		this.ChangeSummary.OutputInInventory = 0;
		int selectedReplacementIndex = this.SelectedReplacementIndex;
		ReplaceGroup currentReplaceGroup = this.CurrentReplaceGroup;
		HashSet<int> countedOutputIds = new HashSet<int>();
		foreach (GenericMachineInstanceRef genericMachineInstanceRef in this._machinesToReplace)
		{
			if (currentReplaceGroup.DoesMatchMachine(genericMachineInstanceRef))
			{
				ReplaceGroup.SwapInfo swapInfo;
				currentReplaceGroup.GetSwapInfoForMachine(genericMachineInstanceRef, selectedReplacementIndex, out swapInfo);
				BuilderInfo myBuilderInfo = genericMachineInstanceRef.MyBuilderInfo;
				ref GridInfo myGridInfo = ref genericMachineInstanceRef.MyGridInfo;
				int variationIndex = myGridInfo.variationIndex;
				bool sameResource = myBuilderInfo.uniqueId == swapInfo.ResourceInfo.uniqueId;
				if (!sameResource || variationIndex != swapInfo.VariationIndex)
				{
					int unitCount = 1;
					// A vertical conveyor counts as dims.y units, so a belt 4 tall adds 4 to its
					// Input entry and to OutputCount.
					if (genericMachineInstanceRef._typeIndex == MachineTypeEnum.Conveyor && genericMachineInstanceRef.Get<ConveyorInstance>().beltShape == ConveyorInstance.BeltShape.Vertical)
					{
						unitCount = myGridInfo.dims.y;
					}
					ReplaceGroup.SwapInfo currentSwapInfo = new ReplaceGroup.SwapInfo(myBuilderInfo, variationIndex);
					if (!this.ChangeSummary.Input.ContainsKey(currentSwapInfo))
					{
						this.ChangeSummary.Input.Add(currentSwapInfo, unitCount);
					}
					else
					{
						Dictionary<ReplaceGroup.SwapInfo, int> input = this.ChangeSummary.Input;
						input[currentSwapInfo] += unitCount;
					}
					if (!countedOutputIds.Contains(swapInfo.ResourceInfo.uniqueId))
					{
						countedOutputIds.Add(swapInfo.ResourceInfo.uniqueId);
						this.ChangeSummary.OutputInInventory += Player.instance.inventory.GetResourceCount(swapInfo.ResourceInfo, false);
					}
					this.ChangeSummary.OutputCount += unitCount;
					// A variation-only swap keeps the same resource, so it adds 1 on top of the
					// inventory count. With 5 in inventory, two such non-conveyor machines give 7.
					if (sameResource)
					{
						this.ChangeSummary.OutputInInventory++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Setting the current state again does nothing. Entering Inactive stops the idle sound, drops
	/// the machine, the selection and the highlights, then runs OnUpdate once so the tool can
	/// re-classify in the same frame; the equality check stops recursion when that OnUpdate sets
	/// Inactive again.
	/// </summary>
	private void SetState(ReplaceTool.EState state)
	{
		if (this.State != state)
		{
			this.State = state;
			if (this.State == ReplaceTool.EState.Inactive)
			{
				Player.instance.audio.replacerIdle.Stop(STOP_MODE.IMMEDIATE);
				this._startingMachine = GenericMachineInstanceRef.INVALID_REFERENCE;
				this._machinesToReplace.Clear();
				this.ClearLastFrameSelectionHighlights();
				this.OnUpdate();
			}
		}
	}

	private void ClearLastFrameSelectionHighlights()
	{
		// Turns off the erasing status on each highlighted machine before emptying the list.
		foreach (IStreamedMachineInstance highlightedMachine in this._highlightedMachines)
		{
			highlightedMachine.SetErasingStatus(false);
		}
		this._highlightedMachines.Clear();
	}

	/// <summary>
	/// Also passed as the filter for range queries, so the hovered machine and the gathered
	/// machines follow the same rule; IsValid is checked first, before the other calls.
	/// </summary>
	private bool CanReplaceMachine(GenericMachineInstanceRef machineRef)
	{
		if (!machineRef.IsValid())
		{
			return false;
		}
		if (!machineRef.CanErase())
		{
			return false;
		}
		BuilderInfo myBuilderInfo = machineRef.MyBuilderInfo;
		return myBuilderInfo.CanBeReplaced();
	}

	/// <summary>
	/// The error sound always plays; the message is translated and flashed only when it is
	/// non-empty.
	/// </summary>
	private void ShowUseError(string errorMessage = null)
	{
		Player.instance.audio.replacerError.PlayRandomClip(true);
		if (!string.IsNullOrEmpty(errorMessage))
		{
			UIManager.instance.systemLog.FlashMessage(LocsUtility.TranslateString(errorMessage, null));
		}
	}

	/// <summary>
	/// Keeps the machines that match the group and whose swap target differs from their current
	/// type, then sends a single ReplaceAction. If none qualify, a different sound plays and
	/// nothing is sent. _frameReplaced is set in both cases, so OnUpdate pauses either way.
	/// </summary>
	private void PerformReplaceOperation()
	{
		ReplaceGroup replaceGroup = this._startingMachine.MyBuilderInfo.replaceGroup;
		List<uint> machineIdsToReplace = new List<uint>(this._machinesToReplace.Count);
		int selectedReplacementIndex = this.SelectedReplacementIndex;
		foreach (GenericMachineInstanceRef genericMachineInstanceRef in this._machinesToReplace)
		{
			if (replaceGroup.DoesMatchMachine(genericMachineInstanceRef))
			{
				ReplaceGroup.SwapInfo swapInfo;
				replaceGroup.GetSwapInfoForMachine(genericMachineInstanceRef, selectedReplacementIndex, out swapInfo);
				if (!swapInfo.DoesMatchMachine(genericMachineInstanceRef.MyBuilderInfo.uniqueId, genericMachineInstanceRef.MyGridInfo.variationIndex))
				{
					machineIdsToReplace.Add(genericMachineInstanceRef.instanceId);
				}
			}
		}
		if (machineIdsToReplace.Count > 0)
		{
			Player.instance.audio.replacerFinish.PlayRandomClip(true);
			ReplaceAction replaceAction = new ReplaceAction
			{
				info = new ReplaceInfo
				{
					machineIDsToReplace = machineIdsToReplace,
					machineInstanceID = this._startingMachine.instanceId,
					replaceOptionIndex = selectedReplacementIndex
				}
			};
			NetworkMessageRelay.instance.SendNetworkAction(replaceAction);
		}
		else
		{
			Player.instance.audio.replacerFinishNoMachines.PlayRandomClip(true);
		}
		this._frameReplaced = Time.frameCount;
	}

	private const string ERROR_NO_OPTIONS = "Not replaceable";

	private const string ERROR_NO_OPTIONS_YET = "No available options yet";

	private List<IStreamedMachineInstance> _highlightedMachines = new List<IStreamedMachineInstance>(1024);

	/// <summary>
	/// A set, so a machine returned by several range queries is held once.
	/// </summary>
	private HashSet<GenericMachineInstanceRef> _machinesToReplace = new HashSet<GenericMachineInstanceRef>(1024);

	private Vector3 _eraseBoxStartingVoxel;

	/// <summary>
	/// Rebuilt on every UpdateActive frame and left at its last value otherwise.
	/// </summary>
	private Bounds _boxBounds;

	private GenericMachineInstanceRef _startingMachine = GenericMachineInstanceRef.INVALID_REFERENCE;

	/// <summary>
	/// Keys are ReplaceGroup instance IDs, and values are indices into that group's Options.
	/// </summary>
	private Dictionary<int, int> _cachedReplacedIndicesPerReplaceGroup = new Dictionary<int, int>();

	/// <summary>
	/// Starts at 0, so the guard in OnUpdate also skips game frames 0 to 2.
	/// </summary>
	private int _frameReplaced;

	/// <summary>
	/// The Over states classify the hovered machine, and only OverValidMachine_HasReplacements lets
	/// a press start Active.
	/// </summary>
	public enum EState
	{
		Inactive,
		NotOverMachine,
		OverValidMachine_HasReplacements,
		OverValidMachine_NoReplacements,
		OverNonReplaceableMachine,
		Active
	}

	/// <summary>
	/// Input maps each current resource and variation to the units being swapped out; OutputCount
	/// and OutputInInventory compare the units needed against what the player holds.
	/// </summary>
	public class ChangeState
	{
		public ReplaceGroup.ReplaceOption OutputOption;

		public int OutputCount;

		public int OutputInInventory;

		public Dictionary<ReplaceGroup.SwapInfo, int> Input = new Dictionary<ReplaceGroup.SwapInfo, int>();
	}
}
