/*
 * Tracks quest progress for the player and drives the tutorial highlight over the UI. Start loads
 * quest definitions from the serialized TutorialDefines into an id map and puts every valid id in
 * the unstarted set. On the host, each LateUpdate collects per-frame machine activity, evaluates
 * start and end conditions, moves ids from unstarted to active to completed, relays the changes
 * over the network, and then clears the per-frame data. Other game systems report events through
 * the On... methods into counters and sets, and quest conditions read them back through the
 * Has..., Amount... and Get... queries. SaveQuestState and LoadQuestState map the same state to
 * and from QuestTrackingSaveInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PropStreaming;
using UnityEngine;
using UnityEngine.UI;

public class PlayerQuestSystem : MonoBehaviour
{
	/// <summary>
	/// Resolved through GameLogic on every access, so it works only once GameLogic.instance exists
	/// and has its questSystem assigned.
	/// </summary>
	public static PlayerQuestSystem instance => GameLogic.instance.questSystem;

    public TutorialDefines tutorialDefines => this._tutorialDefines;

    /// <summary>
    /// Lists active quests whose tag has a start visual, in the enumeration order of the active
    /// set.
    /// </summary>
    public List<QuestData> shownQuests
    {
        get
        {
            // Rebuilds one cached list on every read, so a list a caller holds is cleared and
            // refilled by the next read. For example, with active ids {3, 7, 9} where quest 7 has
            // startVisual None, the result holds quests 3 and 9.
            this._shownQuests.Clear();
            foreach (int key in this.activeQuestIds)
            {
                // Every active id must have an entry in the map, or the indexer throws.
                QuestData questData = this._questsToIds[key];
                if (questData.questTag.startVisual != QuestTag.QuestVisual.None)
                {
                    this._shownQuests.Add(questData);
                }
            }
            return this._shownQuests;
        }
    }

    /// <summary>
    /// Set by OnPlayerRotatedBelt and restored by LoadQuestState. ResetAllProgress does not touch
    /// it.
    /// </summary>
    public bool HasRotatedBelt { get; private set; }

    /// <summary>
    /// Set by OnPlayerSelectedVerticalBelt and persisted like HasRotatedBelt.
    /// </summary>
    public bool HasUsedVerticalBelt { get; private set; }

    public float skyhookDistanceTravelled => this._skyhookDistanceTravelled;

    public float waterWheelGeneratedPower => this._waterWheelGeneratedPower;

    /// <summary>
    /// GetPerFrameValues sets this before EvaluateQuests and ResetPerFrameValues clears it
    /// afterwards, so conditions see true only during evaluation in the same frame.
    /// </summary>
    public bool DidUseHoverpackThisFrame { get; private set; }

    public bool DidUseRailrunnerThisFrame { get; private set; }

    /// <summary>
    /// Incremented by OnDetonatedCharge, written to and read from the save, and zeroed by
    /// ResetAllProgress.
    /// </summary>
    public int ChargesDetonated { get; private set; }

	public bool AreQuestsDisabled
	{
		get
		{
			// True when the current level disables quests or when the game mode setting turns them
			// off. Start, LateStart and every LateUpdate check it.
			return FlowManager.instance.curLevel.disableQuests || GameState.instance.gameModeSettings.GetBoolValue(EGameModeSettingType.General_NoQuests);
		}
	}

	private void Start()
	{
		// The three status sets hold quest unique ids, not QuestData, and the map built below
		// resolves them.
		this.unstartedQuestData.Clear();
		this.activeQuestIds.Clear();
		this.completedQuestIds.Clear();
		int i = 0;
		int count = this._tutorialDefines.questData.Count;
		while (i < count)
		{
			QuestData questData = this._tutorialDefines.questData[i];
			// Dictionary.Add throws on a duplicate uniqueId, and the map is never cleared, so this
			// loop relies on Start running once per component.
			this._questsToIds.Add(questData.uniqueId, questData);
			this.unstartedQuestData.Add(questData.uniqueId);
			i++;
		}
		// Removes quests lacking a main start or end condition and calls Init on the remaining
		// ones. Passing true empties both wake lists first.
		this.ValidateQuests(this.unstartedQuestData, true);
		// Runs after validation, so only quests with both main conditions contribute dependency
		// links.
		this.SetupQuestProgressionDependencies();
		if (!this.AreQuestsDisabled)
		{
			// Highlight and UI setup are deferred to a coroutine so that they wait out any level
			// transition.
			base.StartCoroutine(this.LateStart());
		}
	}

	private IEnumerator LateStart()
	{
		// Polls once per frame until FlowManager finishes transitioning.
		while (FlowManager.isTransitioning)
		{
			yield return null;
		}
		// Checked again because the flag is read from the level and game mode, which can differ
		// once the transition is over.
		if (this.AreQuestsDisabled)
		{
			yield break;
		}
		// Registers the highlight canvas with the UI manager, using the canvas's first child as
		// its RectTransform. This assumes the canvas has at least one child.
		UIManager.instance.RegisterNonMenuCanvas(this._highlightCanvas, this._highlightCanvas.transform.GetChild(0) as RectTransform, false);
		// Runs before RestartActiveQuests so lifetime counts exist before quest UI is restored.
		this.PopulateLifetimeMachines();
		this.RestartActiveQuests();
		yield break;
	}

	private void PopulateLifetimeMachines()
	{
		// Seeds counts only when the dictionary is empty, which means a save that supplied
		// lifetimeMachinesBuilt keeps its values.
		if (this.lifetimeMachinesBuilt.Count == 0)
		{
			List<BuilderInfo> buildableResources = GameDefines.instance.buildableResources;
			for (int i = 0; i < buildableResources.Count; i++)
			{
				// Skips null builder entries and ids already present. Builders without a machine
				// list are left out of the dictionary entirely.
				if (buildableResources[i] != null && !this.lifetimeMachinesBuilt.ContainsKey(buildableResources[i].uniqueId))
				{
					IMachineList machineList = buildableResources[i].GetMachineList();
					if (machineList != null)
					{
						int playerBuiltCount = machineList.GetPlayerBuiltCount(buildableResources[i]);
						this.lifetimeMachinesBuilt.Add(buildableResources[i].uniqueId, playerBuiltCount);
					}
				}
			}
			// Logs the number of builder ids added, not the number of machines.
			Debug.Log(string.Format("Doing first-time initialisation of lifetime machines built. Machines Added: {0}", this.lifetimeMachinesBuilt.Count), this);
		}
	}

	private void RestartActiveQuests()
	{
		// Pins each saved pinned quest back into the quest UI. Ids that no longer resolve to a
		// quest are skipped silently.
		foreach (int id in GameState.instance.pinnedQuestTasks)
		{
			QuestData questFromId = SaveState.GetQuestFromId(id);
			if (questFromId != null)
			{
				UIManager.instance.questUI.AddQuestShown(questFromId);
			}
		}
	}

	/// <summary>
	/// Works on whichever status set is passed in and removes quests that cannot be evaluated. A
	/// quest missing both conditions logs two warnings but is removed once.
	/// </summary>
	private void ValidateQuests(HashSet<int> questList, bool clearWakeLists = true)
	{
		// Ids to drop are gathered first and removed afterwards, because a HashSet cannot be
		// modified while it is being enumerated.
		this._questsToRemove.Clear();
		foreach (int key in questList)
		{
			QuestData questData = this._questsToIds[key];
			if (questData.mainStartCondition == null)
			{
				Debug.LogWarningFormat("{0} Has a Null Start Condition!", new object[]
				{
					questData.name
				});
			}
			if (questData.mainEndCondition == null)
			{
				Debug.LogWarningFormat("{0} Has a Null End Condition!", new object[]
				{
					questData.name
				});
			}
			if (questData.mainEndCondition == null || questData.mainStartCondition == null)
			{
				this._questsToRemove.Add(key);
			}
		}
		int i = 0;
		int count = this._questsToRemove.Count;
		while (i < count)
		{
			questList.Remove(this._questsToRemove[i]);
			i++;
		}
		// The wake lists are emptied before the surviving quests run Init. LoadQuestState passes
		// false for its second call so that the first call's results are kept.
		if (clearWakeLists)
		{
			this.wakeOnQuestsChanged.Clear();
			this.wakeOnMachineBuilt.Clear();
		}
		foreach (int key2 in questList)
		{
			// Init runs only on quests that passed the null checks.
			this._questsToIds[key2].Init();
		}
	}

	/// <summary>
	/// Builds a reverse index from a referenced quest to every QuestProgressionCondition, in any
	/// unstarted quest's start or end list, that points at it. Each such condition starts locked as
	/// Unstarted. Entries are appended, so running this twice would list a condition twice.
	/// </summary>
	private void SetupQuestProgressionDependencies()
	{
		foreach (int key in this.unstartedQuestData)
		{
			QuestData questData = this._questsToIds[key];
			List<ProgressionCondition> startConditions = questData.startConditions;
			for (int i = 0; i < startConditions.Count; i ++)
			{
				// Conditions of other kinds fail the cast and are ignored here.
				QuestProgressionCondition questProgressionCondition = startConditions[i] as QuestProgressionCondition;
				if (questProgressionCondition != null)
				{
					if (!this.questProgressionDependencies.ContainsKey(questProgressionCondition.Quest))
					{
						this.questProgressionDependencies[questProgressionCondition.Quest] = new List<QuestProgressionCondition>();
					}
					this.questProgressionDependencies[questProgressionCondition.Quest].Add(questProgressionCondition);
					// Every dependent condition begins in the Unstarted state.
					// UpdateQuestProgressionDependencies moves it on when the referenced quest
					// starts or completes.
					questProgressionCondition.ChangeLockBecauseOfQuest(QuestProgressionCondition.QuestStatus.Unstarted);
				}
			}
			List<ProgressionCondition> endConditions = questData.endConditions;
			for (int i = 0; i < endConditions.Count; i++)
			{
				QuestProgressionCondition questProgressionCondition2 = endConditions[i] as QuestProgressionCondition;
				if (questProgressionCondition2 != null)
				{
					if (!this.questProgressionDependencies.ContainsKey(questProgressionCondition2.Quest))
					{
						this.questProgressionDependencies[questProgressionCondition2.Quest] = new List<QuestProgressionCondition>();
					}
					this.questProgressionDependencies[questProgressionCondition2.Quest].Add(questProgressionCondition2);
					questProgressionCondition2.ChangeLockBecauseOfQuest(QuestProgressionCondition.QuestStatus.Unstarted);
				}
			}
		}
	}

	/// <summary>
	/// Returns every quest to unstarted and clears almost all tracked counters and flags. It leaves
	/// belt flags, tap-wire data, quest markers, trigger zone registrations, menu flags and
	/// craftedCount unchanged, and it does not rebuild dependency locks.
	/// </summary>
	public void ResetAllProgress()
	{
		this.unstartedQuestData.Clear();
		this.activeQuestIds.Clear();
		this.completedQuestIds.Clear();
		int i = 0;
		int count = this._tutorialDefines.questData.Count;
		while (i < count)
		{
			this.unstartedQuestData.Add(this._tutorialDefines.questData[i].uniqueId);
			i++;
		}
		// Revalidates and re-Inits the quests, and clears the wake lists again.
		this.ValidateQuests(this.unstartedQuestData, true);
		this.hasLookedAround = false;
		this.hasWalked = false;
		this.hasSprinted = false;
		this.hasJumped = false;
		this.hasTriggeredAlternateDialogue = false;
		this.hasNavigatedToolbarHorizontal = false;
		this.hasNavigatedToolbarVertical = false;
		this.hasInteractedWithResearchPedestal = false;
		this.inspectedMachineInfos.Clear();
		this.usedTools.Clear();
		this.builtMachines.Clear();
		this.machinesBuiltThisFrame.Clear();
		this.pickaxeMinedMaterialsThisFrame.Clear();
		this.pickaxeFailedToMineMaterialsThisFrame.Clear();
		this.failedToDrillMaterialThisFrame.Clear();
		this.moleFailedToMineMaterialThisFrame.Clear();
		this.chargeFailedToMineMaterialThisFrame.Clear();
		this.hasMinedOreWithPickaxe = false;
		this.needsMoreCores = false;
		this.threshedPlants.Clear();
		this.grownPlants.Clear();
		this.lowPowerNetworksTracker.Clear();
		this._scanTargetsPerGroup.Clear();
		this.questStartTimestamps.Clear();
		this.questFinishTimestamps.Clear();
		this.equippedItems.Clear();
		this.resourcesPickedUpThisFrame.Clear();
		this.drillSuccesses.Clear();
		this.veinsDepletedPerResource.Clear();
		this.assemblerCrafted.Clear();
		this.enteredTriggerZoneTags.Clear();
		this.exitedTriggerZoneTags.Clear();
		this.insertersThatGaveResourcesThisFrame.Clear();
		this.filterInsertersSetThisFrame.Clear();
		this.plantsGrowingThisFrame.Clear();
		// Clearing lifetime counts means the next PopulateLifetimeMachines call, which currently
		// happens only from LateStart, would reseed them from the machine lists.
		this.lifetimeMachinesBuilt.Clear();
		this.lastBuiltMachines.Clear();
		this.resourceDepositedCount.Clear();
		this.craftingInitiatedCount.Clear();
		this.craftedFromRawCount.Clear();
		this.dialogueEntriesPlayed.Clear();
		this.craftedFromRecipes.Clear();
		this._skyhookDistanceTravelled = 0f;
		this._waterWheelGeneratedPower = 0f;
		this.DidUseHoverpackThisFrame = false;
		this.DidUseRailrunnerThisFrame = false;
		this.ChargesDetonated = 0;
	}

	private void LateUpdate()
	{
		// Nothing happens while a level transition runs or when quests are disabled, including the
		// highlight.
		if (FlowManager.isTransitioning || this.AreQuestsDisabled)
		{
			return;
		}
		// The highlight runs on clients too, because it only reads the local active set.
		this.UpdateUIHighlight();
		// Clients stop here. Only the host gathers activity, evaluates conditions and broadcasts
		// the results.
		if (NetworkConnector.IsClient)
		{
			return;
		}
		// Order matters: per-frame values must be gathered before evaluation and cleared only
		// after it, so that events reported during this frame's Updates are seen exactly once.
		this.GetPerFrameValues();
		this.EvaluateQuests();
		this.ResetPerFrameValues();
	}

	public QuestData IdToQuestData(int id)
	{
		// Throws KeyNotFoundException for ids that Start did not load.
		return this._questsToIds[id];
	}

	private void GetPerFrameValues()
	{
		// Snapshots player movement state into flags that conditions read during this frame's
		// evaluation.
		this.DidUseHoverpackThisFrame = Player.instance.equipment.hoverPack.active;
		this.DidUseRailrunnerThisFrame = Player.instance.fpcontroller.IsAttachedToRail;
		MachineInstanceList<InserterInstance, InserterDefinition> machineList = MachineManager.instance.GetMachineList<InserterInstance, InserterDefinition>(MachineTypeEnum.Inserter);
		if (machineList != null)
		{
			// Walks active inserters through CollectInserterActivity, which records gives, takes
			// and filter settings, and resets the instance's own markers.
			machineList.RunFunctionOnAllActive(new MachineInstanceList<InserterInstance, InserterDefinition>.MyFunction(this.CollectInserterActivity));
		}
		MachineInstanceList<PlanterInstance, PlanterDefinition> machineList2 = MachineManager.instance.GetMachineList<PlanterInstance, PlanterDefinition>(MachineTypeEnum.Planter);
		if (machineList2 != null)
		{
			machineList2.RunFunctionOnAllActive(new MachineInstanceList<PlanterInstance, PlanterDefinition>.MyFunction(this.CollectPlanterActivity));
		}
		// Advances every registered low-power threshold timer by this frame's deltaTime. This
		// reads PowerState.instance directly.
		this.UpdatePowerNetworksLowPowerTracking();
	}

	/// <summary>
	/// Empties every ...ThisFrame collection and both per-frame flags, so that an On... event
	/// affects a single evaluation. machineBuiltThisFrame is cleared in EvaluateQuests instead.
	/// </summary>
	private void ResetPerFrameValues()
	{
		this.DidUseHoverpackThisFrame = false;
		this.DidUseRailrunnerThisFrame = false;
		this.pickaxeMinedMaterialsThisFrame.Clear();
		this.pickaxeFailedToMineMaterialsThisFrame.Clear();
		this.moleFailedToMineMaterialThisFrame.Clear();
		this.chargeFailedToMineMaterialThisFrame.Clear();
		this.failedToDrillMaterialThisFrame.Clear();
		this.insertersThatGaveResourcesThisFrame.Clear();
		this.insertersThatTookResourcesThisFrame.Clear();
		this.filterInsertersSetThisFrame.Clear();
		this.plantsGrowingThisFrame.Clear();
		this.unlocksActivatedThisFrame.Clear();
		this.questMarkersThisFrame.Clear();
		this.resourcesPickedUpThisFrame.Clear();
		this.machinesBuiltThisFrame.Clear();
		this.machinesErasedThisFrame.Clear();
	}

	/// <summary>
	/// Decides transitions first and applies them afterwards, because StartQuest and CompleteQuest
	/// change the very sets being enumerated. A quest that starts in this pass is not tested for
	/// completion until the next frame.
	/// </summary>
	private void EvaluateQuests()
	{
		// A build wakes every condition registered in wakeOnMachineBuilt once, and the flag is
		// then lowered.
		if (this.machineBuiltThisFrame)
		{
			foreach (ProgressionCondition progressionCondition in this.wakeOnMachineBuilt)
			{
				progressionCondition.WakeUp();
			}
			this.machineBuiltThisFrame = false;
		}
		this.readyToStart.Clear();
		foreach (int key in this.unstartedQuestData)
		{
			QuestData questData = this._questsToIds[key];
			// Each unstarted quest tests its start condition; the ones that pass are only
			// collected here.
			if (questData.EvaluateStartCondition())
			{
				this.readyToStart.Add(questData);
			}
		}
		this.completed.Clear();
		foreach (int key2 in this.activeQuestIds)
		{
			QuestData questData2 = this._questsToIds[key2];
			if (questData2.EvaluateEndCondition())
			{
				this.completed.Add(questData2);
			}
			// Partial achievements report progress in steps of partialAchievementInterval. Quests
			// with interval 0 or no main end condition are skipped.
			if (questData2.partialAchievementInterval != 0 && questData2.mainEndCondition != null)
			{
				int progress;
				int total;
				questData2.EvaluateProgressFraction(out progress, out total);
				// Progress equal to or above total is left to CompleteQuest, which sets the full
				// achievement.
				if (progress < total)
				{
					int lastNotified = 0;
					if (this.lastAchievementProgressNotified.ContainsKey(questData2.achievementId))
					{
						lastNotified = this.lastAchievementProgressNotified[questData2.achievementId];
					}
					// Integer division gives the number of whole steps reached. For example, with
					// interval 10, progress 23 and total 50 there are 2 steps. If the last stored
					// value was 1, it becomes 2 and 20 of 50 is reported. Progress below 10 gives
					// 0 steps and never reports.
					if (progress / questData2.partialAchievementInterval > lastNotified)
					{
						this.lastAchievementProgressNotified[questData2.achievementId] = progress / questData2.partialAchievementInterval;
						// The reported value is rounded down to a step boundary, not the raw
						// progress.
						Platform.mgr.TrySetPartialAchievement(questData2.achievementId, this.lastAchievementProgressNotified[questData2.achievementId] * questData2.partialAchievementInterval, total);
					}
				}
			}
		}
		// Conditions that listen for quest changes are woken before the transitions below are
		// applied.
		if (this.readyToStart.Count > 0 || this.completed.Count > 0)
		{
			foreach (ProgressionCondition progressionCondition2 in this.wakeOnQuestsChanged)
			{
				progressionCondition2.WakeUp();
			}
		}
		// Every started quest is applied before any completion.
		foreach (QuestData quest in this.readyToStart)
		{
			this.StartQuest(quest);
		}
		foreach (QuestData quest2 in this.completed)
		{
			this.CompleteQuest(quest2);
		}
		if (this.completed.Count > 0 || this.readyToStart.Count > 0)
		{
			// LateUpdate already returns for clients, so this branch only logs if the method is
			// reached some other way.
			if (NetworkConnector.IsClient)
			{
				Debug.LogWarning("Client running quest evaluation methods!");
				return;
			}
			// Started ids come first and completed ids follow, and numStarted marks the split. For
			// example, 2 starts and 1 completion give [s1, s2, c1] with numStarted 2.
			int[] questIds = new int[this.completed.Count + this.readyToStart.Count];
			int index = 0;
			foreach (QuestData startedQuest in this.readyToStart)
			{
				questIds[index] = startedQuest.uniqueId;
				index++;
			}
			foreach (QuestData completedQuest in this.completed)
			{
				questIds[index] = completedQuest.uniqueId;
				index++;
			}
			QuestStatusInfo questStatusInfo = new QuestStatusInfo
			{
				numStarted = this.readyToStart.Count,
				questIDs = questIds,
				tick = MachineManager.instance.curTick,
				actionID = "none",
				actionType = NetworkAction.NetworkActionType.Quest
			};
			// The message carries the current machine tick alongside the ids.
			NetworkMessageRelay.instance.UpdateQuest(questStatusInfo);
		}
		this.questCheckCounter++;
		// With an interval of 1 the counter goes back to 0 after every call.
		if (this.questCheckCounter >= questCheckIntervalInFrames)
		{
			this.questCheckCounter = 0;
		}
	}

	/// <summary>
	/// Only StartBanner and CompleteBanner produce a system log entry; every other visual value
	/// does nothing.
	/// </summary>
	public void ShowQuestVisual(QuestData quest, QuestTag.QuestVisual visual)
	{
		if (visual == QuestTag.QuestVisual.StartBanner)
		{
			UIManager.instance.systemLog.StartQuest(quest, "", true);
			return;
		}
		if (visual != QuestTag.QuestVisual.CompleteBanner)
		{
			return;
		}
		UIManager.instance.systemLog.CompleteQuest(quest, "");
	}

	/// <summary>
	/// Only NewQuest plays a clip, picked at random from the player's newQuest audio; other sound
	/// values are ignored.
	/// </summary>
	public void PlayQuestSound(QuestTag.QuestSound sound)
	{
		if (sound != QuestTag.QuestSound.NewQuest)
		{
			return;
		}
		Player.instance.audio.newQuest.PlayRandomClip(true);
	}

	/// <summary>
	/// An active quest is first taken through the full CompleteQuest path, with its rewards,
	/// achievement and dialogue. Its timestamps and completed flag are then removed, so it ends up
	/// in none of the three sets. EvaluateQuests only starts unstarted quests, so it stays out
	/// until ResetAllProgress or a load puts it back.
	/// </summary>
	public void DebugResetQuest(QuestData quest)
	{
		if (this.activeQuestIds.Contains(quest.uniqueId))
		{
			this.CompleteQuest(quest);
		}
		this.questStartTimestamps.Remove(quest.uniqueId);
		this.questFinishTimestamps.Remove(quest.uniqueId);
		this.completedQuestIds.Remove(quest.uniqueId);
	}

	public void StartQuest(QuestData quest)
	{
		// The log runs before the null check, so a null quest is still logged.
		Debug.Log("Starting quest " + quest, quest);
		if (quest == null)
		{
			return;
		}
		// Moving the id first means IsQuestActive already reports true for the rest of this method
		// and for the dependency update.
		this.unstartedQuestData.Remove(quest.uniqueId);
		this.activeQuestIds.Add(quest.uniqueId);
		if (quest.grantKeyItemOnStart != null)
		{
			GameState.instance.AddKeyItem(quest.grantKeyItemOnStart);
		}
		// UnityEngine.Object's implicit bool conversion treats a destroyed dialogue asset as
		// absent.
		if (quest.startDialogue)
		{
			UIManager.instance.dialoguePopup.OnTriggerNarrativeEntry(quest.startDialogue, false);
		}
		if (quest.startDatabankEntry != null)
		{
			GameState.instance.RegisterDatabankEntry(quest.startDatabankEntry);
		}
		// Music plays only when the reference has a non-null Guid.
		if (!quest.startMusic.Guid.IsNull)
		{
			DJManager.instance.PlayAudio(quest.startMusic);
		}
		// Dependent conditions learn that this quest is now Active.
		this.UpdateQuestProgressionDependencies(quest, QuestProgressionCondition.QuestStatus.Active);
		// Clears the opened-menu flags, so a new quest needing a menu opened is satisfied only by
		// opening it after the quest starts.
		this.ResetOpenMenus();
		if (quest.startCutscene != null)
		{
			// The cutscene coroutine runs on this component and stops if this component is
			// disabled or destroyed.
			base.StartCoroutine(quest.startCutscene.Run(quest));
		}
		this.PlayQuestSound(quest.questTag.startSound);
		this.ShowQuestVisual(quest, quest.questTag.startVisual);
		if (UIManager.instance.journalMenu.isOpen)
		{
			UIManager.instance.journalMenu.HardRefresh();
		}
		// Pinned-by-default quests go straight into the quest UI. Other quests are only listed as
		// shown, which bumps the journal's new-entry count.
		if (quest.questTag.defaultPinned)
		{
			UIManager.instance.questUI.AddQuestShown(quest);
		}
		else
		{
			GameState.instance.shownQuestTasks.Add(quest.uniqueId);
			GameState.instance.RefreshNumNewJournalEntries();
		}
		// On a repeated start, the steps above have already run and only the timestamp is skipped,
		// so the first start time is kept.
		if (this.questStartTimestamps.ContainsKey(quest.uniqueId))
		{
			Debug.LogError("Starting quest with a duplicate Unique Id (" + quest.name + "). Run CSV Parser or manually update to correct.");
			return;
		}
		// Times are stored in SaveState.currentPlayTime units.
		this.questStartTimestamps.Add(quest.uniqueId, SaveState.currentPlayTime);
	}

	/// <summary>
	/// Completes the quest from whatever state it is in; the guard is on the caller. A quest that
	/// was never started is still added to completed.
	/// </summary>
	public void CompleteQuest(QuestData quest)
	{
		Debug.Log("Completing quest " + quest, quest);
		if (quest == null)
		{
			return;
		}
		// An empty or null achievement id skips the platform call.
		if (quest.achievementId != null && quest.achievementId != "")
		{
			Platform.mgr.TrySetAchievement(quest.achievementId);
		}
		// Dependents are switched to Completed before the sets change.
		this.UpdateQuestProgressionDependencies(quest, QuestProgressionCondition.QuestStatus.Completed);
		this.completedQuestIds.Add(quest.uniqueId);
		this.activeQuestIds.Remove(quest.uniqueId);
		if (quest.consumeKeyItemOnEnd != null)
		{
			GameState.instance.ConsumeKeyItem(quest.consumeKeyItemOnEnd);
		}
		if (quest.endDialogue)
		{
			UIManager.instance.dialoguePopup.OnTriggerNarrativeEntry(quest.endDialogue, false);
		}
		if (quest.endDatabankEntry != null)
		{
			GameState.instance.RegisterDatabankEntry(quest.endDatabankEntry);
		}
		if (quest.endCutscene != null)
		{
			base.StartCoroutine(quest.endCutscene.Run(quest));
		}
		if (!quest.endMusic.Guid.IsNull)
		{
			DJManager.instance.PlayAudio(quest.endMusic);
		}
		// Removes the quest from the saved pinned list and tells the quest UI it is finished.
		GameState.instance.pinnedQuestTasks.Remove(quest.uniqueId);
		UIManager.instance.questUI.FinishQuestShown(quest);
		this.PlayQuestSound(quest.questTag.completeSound);
		this.ShowQuestVisual(quest, quest.questTag.completeVisual);
		// A repeated completion logs an error and keeps the first finish time.
		if (this.questFinishTimestamps.ContainsKey(quest.uniqueId))
		{
			Debug.LogError("Finished quest with a duplicate Unique Id (" + quest.name + "). Run CSV Parser or manually update to correct.");
		}
		else
		{
			this.questFinishTimestamps.Add(quest.uniqueId, SaveState.currentPlayTime);
		}
		if (quest.reward != null)
		{
			// Rewards are granted later by a coroutine on this component, so disabling the
			// component before the delay ends cancels them.
			base.StartCoroutine(this.ShowRewardsDelay(quest.reward));
		}
		if (UIManager.instance.journalMenu.isOpen)
		{
			UIManager.instance.journalMenu.HardRefresh();
		}
	}

	/// <summary>
	/// Pushes the new status to every condition that references this quest. Quests nothing depends
	/// on are ignored.
	/// </summary>
	private void UpdateQuestProgressionDependencies(QuestData quest, QuestProgressionCondition.QuestStatus currentStatus)
	{
		if (this.questProgressionDependencies.ContainsKey(quest))
		{
			List<QuestProgressionCondition> list = this.questProgressionDependencies[quest];
			for (int i = 0; i < list.Count; i++)
			{
				list[i].ChangeLockBecauseOfQuest(currentStatus);
			}
		}
	}

	/// <summary>
	/// Waits 0.75 seconds, then plays a sound, grants a reward and waits again for each entry.
	/// Three rewards are therefore granted at 0.75, 1.5 and 2.25 seconds. An entry with null info
	/// still plays the sound but logs an error and skips the wait, so the next reward follows at
	/// once.
	/// </summary>
	private IEnumerator ShowRewardsDelay(List<Reward> rewards)
	{
		float showRewardsDelay = 0.75f;
		yield return new WaitForSeconds(showRewardsDelay);
		foreach (Reward reward in rewards)
		{
			Player.instance.audio.rewardPopup.PlayRandomClip(true);
			if (reward.info == null)
			{
				Debug.LogError(string.Format("Trying to award null resource as reward for {0}", reward));
			}
			else
			{
				Player.instance.inventory.AddResources(reward.info, reward.quantity);
				UIManager.instance.hud.OnCollectResources(reward.info, reward.quantity);
				yield return new WaitForSeconds(showRewardsDelay);
			}
		}
		yield break;
	}

	public void CompleteQuest(int questID)
	{
		// The other overload logs and returns when the id does not resolve to a quest.
		this.CompleteQuest(SaveState.GetQuestFromId(questID));
	}

	/// <summary>
	/// Checks membership by uniqueId; qData must not be null.
	/// </summary>
	public bool IsQuestUnstarted(QuestData qData)
	{
		return this.unstartedQuestData.Contains(qData.uniqueId);
	}

	public bool IsQuestActive(QuestData qData)
	{
		return this.activeQuestIds.Contains(qData.uniqueId);
	}

	public bool IsQuestCompleted(QuestData qData)
	{
		return this.completedQuestIds.Contains(qData.uniqueId);
	}

	/// <summary>
	/// Indexes the visible quest list (shownQuests), not every active quest, and returns null when
	/// n is out of range. Each access of shownQuests rebuilds the list, so this call rebuilds it
	/// twice.
	/// </summary>
	public QuestData NthActiveQuest(int n)
	{
		if (this.shownQuests.Count > n && n >= 0)
		{
			return this.shownQuests[n];
		}
		return null;
	}

	/// <summary>
	/// Counts only quests with a start visual, matching NthActiveQuest's indexing.
	/// </summary>
	public int GetNumActiveQuests()
	{
		return this.shownQuests.Count;
	}

	public void OnAlternateDialogueTriggered()
	{
		this.hasTriggeredAlternateDialogue = true;
	}

	public bool HasAlternateDialogueTriggered()
	{
		return this.hasTriggeredAlternateDialogue;
	}

	public void RegisterTriggerZone(string tag, TriggerZone triggerZone)
	{
		// Empty tags and the literal "None" are ignored. The same zone can be registered more than
		// once under one tag.
		if (string.IsNullOrEmpty(tag) || tag == "None")
		{
			return;
		}
		if (!this.triggerZonesWithTags.ContainsKey(tag))
		{
			this.triggerZonesWithTags.Add(tag, new List<TriggerZone>());
		}
		this.triggerZonesWithTags[tag].Add(triggerZone);
	}

	public void RegisterQuestTriggeredInteraction(string tag, Interaction interaction)
	{
		// Uses the same tag rules as trigger zones. Registrations persist for the component's
		// lifetime and are neither saved nor reset.
		if (string.IsNullOrEmpty(tag) || tag == "None")
		{
			return;
		}
		if (!this.questTriggeredInteractions.ContainsKey(tag))
		{
			this.questTriggeredInteractions.Add(tag, new List<Interaction>());
		}
		this.questTriggeredInteractions[tag].Add(interaction);
	}

	/// <summary>
	/// Calls Interact on every interaction registered under the tag. Returns true whenever the tag
	/// is known, even if its list is empty.
	/// </summary>
	public bool TriggerQuestDrivenInteraction(string tag)
	{
		if (!this.questTriggeredInteractions.ContainsKey(tag))
		{
			return false;
		}
		using (List<Interaction>.Enumerator enumerator = this.questTriggeredInteractions[tag].GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				Interaction interaction = enumerator.Current;
				interaction.Interact();
			}
		}
		return true;
	}

	/// <summary>
	/// Spawns the tip at the most recent build position for that machine type, plus the offset;
	/// Vector3Int converts implicitly to Vector3. Returns false if no machine of that type has been
	/// built since start, load or reset, because lastBuiltMachines is not saved.
	/// </summary>
	public bool TriggerTutorialTip(MachineTypeEnum lastBuiltMachineType, TutorialTip tutorialTipPrefab, Vector3 offsetPosition)
	{
		Vector3Int position;
		if (this.lastBuiltMachines.TryGetValue(lastBuiltMachineType, out position))
		{
			UnityEngine.Object.Instantiate<TutorialTip>(tutorialTipPrefab, position + offsetPosition, Quaternion.identity);
			return true;
		}
		return false;
	}

	/// <summary>
	/// True if any zone registered under the tag currently contains the player. Unknown tags give
	/// false.
	/// </summary>
	public bool InTriggerZone(string tag)
	{
		if (this.triggerZonesWithTags.ContainsKey(tag))
		{
			using (List<TriggerZone>.Enumerator enumerator = this.triggerZonesWithTags[tag].GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (enumerator.Current.playerInZone)
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	public void OnEnterTriggerZone(string tag)
	{
		// Entered and exited tags accumulate and are saved, so these record that it ever happened,
		// not just this frame.
		this.enteredTriggerZoneTags.Add(tag);
	}

	public void OnExitTriggerZone(string tag)
	{
		this.exitedTriggerZoneTags.Add(tag);
	}

	public bool HasEnteredTriggerZone(string tag)
	{
		// Empty and "None" tags always answer false.
		return !string.IsNullOrEmpty(tag) && tag != "None" && this.enteredTriggerZoneTags.Contains(tag);
	}

	public bool HasExitedTriggerZone(string tag)
	{
		return !string.IsNullOrEmpty(tag) && tag != "None" && this.exitedTriggerZoneTags.Contains(tag);
	}

	/// <summary>
	/// Every marker is recorded both permanently and for this frame. Each trigger of the scan tag
	/// adds one to the scan count, including repeats. For the insert prefix, the rest of the tag is
	/// parsed as an integer index, so the prefix followed by 3 adds 3. A non-numeric or empty
	/// suffix only logs.
	/// </summary>
	public void OnTriggeredQuestMarker(string tag)
	{
		this.questMarkers.Add(tag);
		this.questMarkersThisFrame.Add(tag);
		if (tag == "02_SINECoil")
		{
			this.tapWiresScanned++;
			return;
		}
		if (tag.StartsWith("02_PULSE_Tapwire_Inserted_"))
		{
			int item;
			if (int.TryParse(tag.Replace("02_PULSE_Tapwire_Inserted_", ""), out item))
			{
				Debug.Log(string.Format("Got index {0}", item));
				this.tapWiresInserted.Add(item);
				return;
			}
			Debug.Log("failed to parse index from " + tag);
		}
	}

	/// <summary>
	/// Reads the permanent marker set, which is saved and loaded.
	/// </summary>
	public bool HasQuestMarkerBeenTriggered(string tag)
	{
		return !string.IsNullOrEmpty(tag) && tag != "None" && this.questMarkers.Contains(tag);
	}

	public int GetNumOfTapWiresScanned()
	{
		return this.tapWiresScanned;
	}

	/// <summary>
	/// Tap wire indices come from OnTriggeredQuestMarker or from the compatibility rebuild in
	/// LoadQuestState.
	/// </summary>
	public bool IsTapWireInserted(int tapWireIndex)
	{
		return this.tapWiresInserted.Contains(tapWireIndex);
	}

	public void OnPlayerRotatedBelt()
	{
		this.HasRotatedBelt = true;
	}

	public void OnPlayerSelectedVerticalBelt()
	{
		this.HasUsedVerticalBelt = true;
	}

	/// <summary>
	/// Groups streamable targets by scan group so that scan counts can be tallied. Targets without
	/// a group are ignored, and a target registered twice counts twice.
	/// </summary>
	public void RegisterScanTarget(StreamableData streamableData)
	{
		if (streamableData.scanGroup != null)
		{
			List<StreamableData> list;
			if (!this._scanTargetsPerGroup.TryGetValue(streamableData.scanGroup, out list))
			{
				list = new List<StreamableData>();
				this._scanTargetsPerGroup.Add(streamableData.scanGroup, list);
			}
			list.Add(streamableData);
		}
	}

	/// <summary>
	/// Counts a target as scanned when its first spawn entry has a prop state whose scanProgress is
	/// at least 1. Targets with no spawn data, or no state in PropManager, are not counted.
	/// </summary>
	public int GetScanGroupPlayerScans(ScanTargetGroup scanGroup)
	{
		int num = 0;
		List<StreamableData> list;
		if (this._scanTargetsPerGroup.TryGetValue(scanGroup, out list))
		{
			using (List<StreamableData>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					StreamableData streamableData = enumerator.Current;
					PropStreaming.PropState propState;
					if (streamableData != null && streamableData.spawnDataCollections.Length != 0 && streamableData.spawnDataCollections[0].spawnData.Length != 0 && PropStreaming.PropManager.instance.GetPropState(streamableData.spawnDataCollections[0].spawnData[0].lookup, out propState) && propState.scanProgress >= 1f)
					{
						num++;
					}
				}
			}
		}
		return num;
	}

	/// <summary>
	/// The maximum is the number of registered targets, not the number that can be resolved to
	/// props.
	/// </summary>
	public int GetScanGroupMaxScans(ScanTargetGroup scanGroup)
	{
		List<StreamableData> list;
		if (this._scanTargetsPerGroup.TryGetValue(scanGroup, out list))
		{
			return list.Count;
		}
		return 0;
	}

	public bool HasQuestMarkerBeenTriggeredThisFrame(string tag)
	{
		// Reads the per-frame marker set, which ResetPerFrameValues clears.
		return !string.IsNullOrEmpty(tag) && tag != "None" && this.questMarkersThisFrame.Contains(tag);
	}

	public void OnLookAround()
	{
		// On a client the first look is sent to the host, where quests are evaluated. Later looks
		// and host-side calls only set the local flag.
		if (!this.hasLookedAround && NetworkConnector.IsClient)
		{
			NetworkMessageRelay.instance.SendNetworkAction(new QuestStatusAction
			{
				questCompleted = QuestStatusAction.ClientAuthQuests.Look
			});
		}
		this.hasLookedAround = true;
	}

	public bool HasLookedAround()
	{
		return this.hasLookedAround;
	}

	public void OnWalk()
	{
		// The same first-time client notification as OnLookAround, carrying Walk.
		if (!this.hasWalked && NetworkConnector.IsClient)
		{
			NetworkMessageRelay.instance.SendNetworkAction(new QuestStatusAction
			{
				questCompleted = QuestStatusAction.ClientAuthQuests.Walk
			});
		}
		this.hasWalked = true;
	}

	public void OnSprint()
	{
		// The same first-time client notification, carrying Sprint.
		if (!this.hasSprinted && NetworkConnector.IsClient)
		{
			NetworkMessageRelay.instance.SendNetworkAction(new QuestStatusAction
			{
				questCompleted = QuestStatusAction.ClientAuthQuests.Sprint
			});
		}
		this.hasSprinted = true;
	}

	public bool HasWalked()
	{
		return this.hasWalked;
	}

	public bool HasSprinted()
	{
		return this.hasSprinted;
	}

	public void OnJump()
	{
		// The same first-time client notification, carrying Jump.
		if (!this.hasJumped && NetworkConnector.IsClient)
		{
			NetworkMessageRelay.instance.SendNetworkAction(new QuestStatusAction
			{
				questCompleted = QuestStatusAction.ClientAuthQuests.Jump
			});
		}
		this.hasJumped = true;
	}

	public bool HasJumped()
	{
		return this.hasJumped;
	}

	public void OnInspectMachine(BuilderInfo info)
	{
		this.inspectedMachineInfos.Add(info);
	}

	public bool HasInspectedMachineType(BuilderInfo info)
	{
		// A null info gives false.
		return info != null && this.inspectedMachineInfos.Contains(info);
	}

	/// <summary>
	/// A quest without a recorded start time reports a time 99999 play-time units beyond now. For
	/// example, at play time 500 the result is 100499, later than any real start.
	/// </summary>
	public int GetQuestStartTime(QuestData qData)
	{
		if (this.questStartTimestamps.ContainsKey(qData.uniqueId))
		{
			return this.questStartTimestamps[qData.uniqueId];
		}
		return SaveState.currentPlayTime + 99999;
	}

	/// <summary>
	/// Finish times are not written by SaveQuestState, so after a load, quests completed earlier
	/// report the placeholder.
	/// </summary>
	public int GetQuestFinishTime(QuestData qData)
	{
		if (this.questFinishTimestamps.ContainsKey(qData.uniqueId))
		{
			return this.questFinishTimestamps[qData.uniqueId];
		}
		return SaveState.currentPlayTime + 99999;
	}

	public void OnNavigateToolbarHorizontal()
	{
		this.hasNavigatedToolbarHorizontal = true;
	}

	public bool HasNavigatedToolbarHorizontal()
	{
		return this.hasNavigatedToolbarHorizontal;
	}

	public void OnNavigateToolbarVertical()
	{
		this.hasNavigatedToolbarVertical = true;
	}

	public bool HasNavigatedToolbarVertical()
	{
		return this.hasNavigatedToolbarVertical;
	}

	public void OnInteractWithResearchPedestal()
	{
		this.hasInteractedWithResearchPedestal = true;
	}

	public bool HasInteractedWithResearchPedestal()
	{
		return this.hasInteractedWithResearchPedestal;
	}

	/// <summary>
	/// Raises the flag that wakes wakeOnMachineBuilt conditions on the next evaluation. It also
	/// records the builder permanently and the builder-variant pair for this frame, and overwrites
	/// the last build position for the machine type.
	/// </summary>
	public void OnBuildMachine(BuilderInfo info, MachineTypeEnum machineType, Vector3Int position, int variantIndex)
	{
		this.machineBuiltThisFrame = true;
		this.builtMachines.Add(info);
		this.machinesBuiltThisFrame.Add(new ValueTuple<BuilderInfo, int>(info, variantIndex));
		if (!this.lastBuiltMachines.ContainsKey(machineType))
		{
			this.lastBuiltMachines.Add(machineType, position);
			return;
		}
		this.lastBuiltMachines[machineType] = position;
	}

	public bool HasBuiltMachine(BuilderInfo info)
	{
		return info != null && this.builtMachines.Contains(info);
	}

	public bool HasBuiltMachineThisFrame(BuilderInfo info, int variantIndex)
	{
		if (info != null)
		{
			for (int i = 0; i < this.machinesBuiltThisFrame.Count; i++)
			{
				// Matches on uniqueId, and a variantIndex of -1 accepts any variant.
				if (this.machinesBuiltThisFrame[i].Item1.uniqueId == info.uniqueId && (variantIndex == -1 || this.machinesBuiltThisFrame[i].Item2 == variantIndex))
				{
					return true;
				}
			}
			// Reached only when the loop found nothing; it then falls back to an exact tuple
			// lookup.
			return this.machinesBuiltThisFrame.Contains(new ValueTuple<BuilderInfo, int>(info, variantIndex));
		}
		return false;
	}

	public void OnPlayerErasedMachine(BuilderInfo info)
	{
		this.machinesErasedThisFrame.Add(info);
	}

	/// <summary>
	/// Per-frame only; ResetPerFrameValues empties the set.
	/// </summary>
	public bool HasErasedMachineThisFrame(BuilderInfo info)
	{
		return this.machinesErasedThisFrame.Contains(info);
	}

	/// <summary>
	/// Scans the dictionary linearly for the builder's id and returns 0 if absent. builderInfo must
	/// not be null.
	/// </summary>
	public int GetMachinesBuiltOverLifetime(BuilderInfo builderInfo)
	{
		foreach (KeyValuePair<int, int> keyValuePair in this.lifetimeMachinesBuilt)
		{
			if (keyValuePair.Key == builderInfo.uniqueId)
			{
				return keyValuePair.Value;
			}
		}
		return 0;
	}

	/// <summary>
	/// Sums the counts of every builder id that resolves to a BuilderInfo of the requested machine
	/// type. Ids that no longer resolve are skipped.
	/// </summary>
	public int GetMachinesBuiltOverLifetime(MachineTypeEnum machineType)
	{
		int num = 0;
		foreach (KeyValuePair<int, int> keyValuePair in this.lifetimeMachinesBuilt)
		{
			BuilderInfo builderInfo = SaveState.GetResInfoFromId(keyValuePair.Key) as BuilderInfo;
			if (builderInfo != null && builderInfo.GetInstanceType() == machineType)
			{
				num += keyValuePair.Value;
			}
		}
		return num;
	}

	/// <summary>
	/// Queries the current grid contents inside each zone's bounds, not build events. It is true if
	/// any zone with the tag holds a machine with this builder's id.
	/// </summary>
	public bool HasBuiltMachineWithinTriggerBox(BuilderInfo info, string tag)
	{
		if (info != null && !string.IsNullOrEmpty(tag) && tag != "None" && this.triggerZonesWithTags.ContainsKey(tag))
		{
			List<TriggerZone> list = this.triggerZonesWithTags[tag];
			for (int i = 0; i < list.Count; i++)
			{
				GridManager gridManager = GridManager.instance;
				Vector3Int minCoord = list[i].minCoord;
				Vector3Int maxCoord = list[i].maxCoord;
				if (gridManager.CheckForMachineOfTypeInBounds(in minCoord, in maxCoord, info.uniqueId))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Reports true when no zone with the tag holds a machine of this builder. For example, after
	/// the player removes the only such machine the grid check fails for every zone and the result
	/// is true. A null info, an empty or "None" tag, or an unregistered tag also give true.
	/// </summary>
	public bool HasErasedMachineWithinTriggerBox(BuilderInfo info, string tag)
	{
		if (info != null && !string.IsNullOrEmpty(tag) && tag != "None" && this.triggerZonesWithTags.ContainsKey(tag))
		{
			List<TriggerZone> list = this.triggerZonesWithTags[tag];
			for (int i = 0; i < list.Count; i++)
			{
				GridManager gridManager = GridManager.instance;
				Vector3Int minCoord = list[i].minCoord;
				Vector3Int maxCoord = list[i].maxCoord;
				if (gridManager.CheckForMachineOfTypeInBounds(in minCoord, in maxCoord, info.uniqueId))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// True if the grid reports power inside any zone registered under the tag.
	/// </summary>
	public bool HasPowerWithinTriggerBox(string tag)
	{
		if (!string.IsNullOrEmpty(tag) && tag != "None" && this.triggerZonesWithTags != null && this.triggerZonesWithTags.ContainsKey(tag) && this.triggerZonesWithTags[tag] != null)
		{
			List<TriggerZone> list = this.triggerZonesWithTags[tag];
			for (int i = 0; i < list.Count; i++)
			{
				GridManager gridManager = GridManager.instance;
				Vector3Int minCoord = list[i].minCoord;
				Vector3Int maxCoord = list[i].maxCoord;
				if (gridManager.CheckForPowerInBounds(in minCoord, in maxCoord))
				{
					return true;
				}
			}
		}
		return false;
	}

	public void OnUseTool(EquippableResourceInfo info)
	{
		// A client reports each tool to the host the first time it is used, sending the tool's
		// uniqueId as extra data.
		if (info != null && !this.usedTools.Contains(info) && NetworkConnector.IsClient)
		{
			NetworkMessageRelay.instance.SendNetworkAction(new QuestStatusAction
			{
				questCompleted = QuestStatusAction.ClientAuthQuests.UseTool,
				extraData = info.uniqueId
			});
		}
		this.usedTools.Add(info);
	}

	public bool HasUsedTool(EquippableResourceInfo info)
	{
		return info != null && this.usedTools.Contains(info);
	}

	public void OnMineOreWithPickaxe()
	{
		this.hasMinedOreWithPickaxe = true;
	}

	public bool HasMinedOreWithPickaxe()
	{
		return this.hasMinedOreWithPickaxe;
	}

	public void OnMineMaterialWithPickaxe(VoxelMaterial resType)
	{
		this.pickaxeMinedMaterialsThisFrame.Add(resType.uniqueId);
	}

	public void OnNeedsMoreCores()
	{
		this.needsMoreCores = true;
	}

	public void OnFailToMineMaterialWithPickaxe(VoxelMaterial resType)
	{
		this.pickaxeFailedToMineMaterialsThisFrame.Add(resType.uniqueId);
	}

	public void OnFailToDrillMaterial(VoxelMaterial resType)
	{
		this.failedToDrillMaterialThisFrame.Add(resType.uniqueId);
	}

	public void OnFailToMineMaterialWithMOLE(VoxelMaterial resType)
	{
		this.moleFailedToMineMaterialThisFrame.Add(resType.uniqueId);
	}

	public void OnFailToMineMaterialWithCharge(VoxelMaterial resType)
	{
		this.chargeFailedToMineMaterialThisFrame.Add(resType.uniqueId);
	}

	public bool HasMinedMaterialWithPickaxe(VoxelMaterial resType)
	{
		return resType != null && this.pickaxeMinedMaterialsThisFrame.Contains(resType.uniqueId);
	}

	public void OnDetonatedCharge()
	{
		this.ChargesDetonated++;
	}

	public bool NeedsMoreCores()
	{
		return this.needsMoreCores;
	}

	public bool HasFailedToMineMaterialWithPickaxe(VoxelMaterial resType)
	{
		return this.CheckIfFailedToMineAnythingThisFrame(this.pickaxeFailedToMineMaterialsThisFrame, resType);
	}

	public bool HasFailedToDrillMaterial(VoxelMaterial resType)
	{
		return this.CheckIfFailedToMineAnythingThisFrame(this.failedToDrillMaterialThisFrame, resType);
	}

	public bool HasFailedToMineMaterialWithMOLE(VoxelMaterial resType)
	{
		return this.CheckIfFailedToMineAnythingThisFrame(this.moleFailedToMineMaterialThisFrame, resType);
	}

	public bool HasFailedToMineMaterialWithCharge(VoxelMaterial resType)
	{
		return this.CheckIfFailedToMineAnythingThisFrame(this.chargeFailedToMineMaterialThisFrame, resType);
	}

	/// <summary>
	/// A null resType asks whether anything failed this frame; otherwise only that material's id is
	/// checked.
	/// </summary>
	private bool CheckIfFailedToMineAnythingThisFrame(HashSet<int> frameMineFails, VoxelMaterial resType)
	{
		if (resType != null)
		{
			return frameMineFails.Contains(resType.uniqueId);
		}
		return frameMineFails.Count > 0;
	}

	public void OnEquipItem(ResourceInfo info)
	{
		this.equippedItems.Add(info);
	}

	public bool HasEquippedItem(ResourceInfo info)
	{
		return info != null && this.equippedItems.Contains(info);
	}

	/// <summary>
	/// A null giveTo accepts any destination. Entries come from CollectInserterActivity for this
	/// frame only.
	/// </summary>
	public bool HasInserterGiven(BuilderInfo giveTo, ResourceInfo targetResource)
	{
		if (targetResource != null)
		{
			for (int i = 0; i < this.insertersThatGaveResourcesThisFrame.Count; i++)
			{
				if (this.insertersThatGaveResourcesThisFrame[i].resourceGivenThisFrame == targetResource.uniqueId && (giveTo == null || this.insertersThatGaveResourcesThisFrame[i].giveResourceContainer.builderInfo == giveTo))
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool HasInserterTaken(BuilderInfo takesFrom, ResourceInfo targetResource)
	{
		if (targetResource != null)
		{
			for (int i = 0; i < this.insertersThatTookResourcesThisFrame.Count; i++)
			{
				if (this.insertersThatTookResourcesThisFrame[i].resourceTakenThisFrame == targetResource.uniqueId && (takesFrom == null || this.insertersThatTookResourcesThisFrame[i].takeResourceContainer.builderInfo == takesFrom))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// MachineTypeEnum.NONE acts as the wildcard for the destination type.
	/// </summary>
	public bool HasInserterGivenToType(MachineTypeEnum giveTo, ResourceInfo targetResource)
	{
		if (targetResource != null)
		{
			for (int i = 0; i < this.insertersThatGaveResourcesThisFrame.Count; i++)
			{
				if (this.insertersThatGaveResourcesThisFrame[i].resourceGivenThisFrame == targetResource.uniqueId && (giveTo == MachineTypeEnum.NONE || this.insertersThatGaveResourcesThisFrame[i].giveResourceContainer.typeIndex == giveTo))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// NONE likewise accepts any source type.
	/// </summary>
	public bool HasInserterTakenFromType(MachineTypeEnum takeFrom, ResourceInfo targetResource)
	{
		if (targetResource != null)
		{
			for (int i = 0; i < this.insertersThatTookResourcesThisFrame.Count; i++)
			{
				if (this.insertersThatTookResourcesThisFrame[i].resourceTakenThisFrame == targetResource.uniqueId && (takeFrom == MachineTypeEnum.NONE || this.insertersThatTookResourcesThisFrame[i].takeResourceContainer.typeIndex == takeFrom))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Filter ids are collected every frame while a filter inserter is set, so this stays true as
	/// long as the filter remains set.
	/// </summary>
	public bool HasFilterInserterBeenSet(ResourceInfo targetResource)
	{
		if (targetResource != null)
		{
			for (int i = 0; i < this.filterInsertersSetThisFrame.Count; i++)
			{
				if (this.filterInsertersSetThisFrame[i] == targetResource.uniqueId)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Finds the stats entry for the resource by linear search and increments it. A new resource
	/// starts at 1.
	/// </summary>
	public void OnDrillSuccess(ResourceInfo minedResource)
	{
		foreach (DrillStats drillStats in this.drillSuccesses)
		{
			if (drillStats.resource == minedResource)
			{
				drillStats.IncrementDrilled();
				return;
			}
		}
		this.drillSuccesses.Add(new DrillStats(minedResource, 1));
	}

	/// <summary>
	/// Returns false for a resource never drilled, even when targetAmount is 0.
	/// </summary>
	public bool HasDrillSuccess(ResourceInfo minedResource, int targetAmount)
	{
		if (minedResource != null)
		{
			foreach (DrillStats drillStats in this.drillSuccesses)
			{
				if (drillStats.resource == minedResource)
				{
					return drillStats.amountDrilled >= targetAmount;
				}
			}
		}
		return false;
	}

	public int AmountDrilled(ResourceInfo minedResource)
	{
		if (minedResource != null)
		{
			foreach (DrillStats drillStats in this.drillSuccesses)
			{
				if (drillStats.resource == minedResource)
				{
					return drillStats.amountDrilled;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// The threshold is turned into a whole percent key, so 0.5 becomes 50. The first query for a
	/// threshold only creates its tracker, and timers start accumulating on the next host frame, so
	/// the first answer is false. Duration is in seconds of scaled game time.
	/// </summary>
	public bool HasPowerNetworkBeenUnderForDuration(float powerThreshold, float duration)
	{
		if (PowerState.instance == null)
		{
			return false;
		}
		int num = Mathf.RoundToInt(powerThreshold * 100f);
		if (!this.lowPowerNetworksTracker.ContainsKey(num))
		{
			this.lowPowerNetworksTracker.Add(num, new Dictionary<int, float>());
		}
		using (Dictionary<int, float>.Enumerator enumerator = this.lowPowerNetworksTracker[num].GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				if (enumerator.Current.Value >= duration)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// For every registered threshold and every network whose machines scale with power, adds
	/// deltaTime while satisfaction is above 0 and at or below the threshold, and otherwise resets
	/// to 0. For example, with threshold key 50, a network at 0.3 satisfaction accumulates, while
	/// one at 0 or 0.6 resets.
	/// </summary>
	private void UpdatePowerNetworksLowPowerTracking()
	{
		PowerNetwork[] powerNetworks = PowerState.instance.powerNetworks;
		foreach (KeyValuePair<int, Dictionary<int, float>> keyValuePair in this.lowPowerNetworksTracker)
		{
			int key;
			Dictionary<int, float> value;
			keyValuePair.Deconstruct(out key, out value);
			int num = key;
			Dictionary<int, float> dictionary = value;
			for (int i = 0; i < powerNetworks.Length; i++)
			{
				if (powerNetworks[i].HasMachinesThatScaleWithPower())
				{
					int id = powerNetworks[i].id;
					int num2 = Mathf.RoundToInt(powerNetworks[i].satisfactionLevel * 100f);
					if (!dictionary.ContainsKey(id))
					{
						dictionary.Add(id, 0f);
					}
					if (num2 > 0 && num2 <= num)
					{
						dictionary[id] = dictionary[id] + Time.deltaTime;
					}
					else
					{
						dictionary[id] = 0f;
					}
				}
			}
		}
	}

	public void OnVeinDepleted(ResourceInfo resourceInfo)
	{
		int num;
		// TryGetValue leaves 0 for an unseen resource, so the first depletion stores 1.
		this.veinsDepletedPerResource.TryGetValue(resourceInfo.uniqueId, out num);
		this.veinsDepletedPerResource[resourceInfo.uniqueId] = num + 1;
	}

	/// <summary>
	/// A null resource returns the total over all resources.
	/// </summary>
	public int GetVeinDepletedCount(ResourceInfo resourceInfo)
	{
		int num = 0;
		if (resourceInfo != null)
		{
			this.veinsDepletedPerResource.TryGetValue(resourceInfo.uniqueId, out num);
		}
		else
		{
			foreach (KeyValuePair<int, int> keyValuePair in this.veinsDepletedPerResource)
			{
				int key;
				int value;
				keyValuePair.Deconstruct(out key, out value);
				int num2 = value;
				num += num2;
			}
		}
		return num;
	}

	/// <summary>
	/// Finds the stats entry by linear search and adds the amount. An unseen resource starts at
	/// that amount.
	/// </summary>
	public void OnAssemblerCraft(ResourceInfo assembled, int amount)
	{
		foreach (AssemblerStats assemblerStats in this.assemblerCrafted)
		{
			if (assemblerStats.resource == assembled)
			{
				assemblerStats.IncrementAssembled(amount);
				return;
			}
		}
		this.assemblerCrafted.Add(new AssemblerStats(assembled, amount));
	}

	public bool HasAssemblerCrafted(ResourceInfo assembled, int targetAmount)
	{
		if (assembled != null)
		{
			foreach (AssemblerStats assemblerStats in this.assemblerCrafted)
			{
				if (assemblerStats.resource == assembled)
				{
					return assemblerStats.amountAssembled >= targetAmount;
				}
			}
		}
		return false;
	}

	public int AmountCrafted(ResourceInfo assembledResource)
	{
		if (assembledResource != null)
		{
			foreach (AssemblerStats assemblerStats in this.assemblerCrafted)
			{
				if (assemblerStats.resource == assembledResource)
				{
					return assemblerStats.amountAssembled;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Smelting shares the assembler store, so smelted and assembled amounts of the same resource
	/// add together.
	/// </summary>
	public void OnSmelterCraft(ResourceInfo smelted, int amount)
	{
		this.OnAssemblerCraft(smelted, amount);
	}

	public bool HasSmelterCrafted(ResourceInfo smelted, int targetAmount)
	{
		return smelted != null && this.HasAssemblerCrafted(smelted, targetAmount);
	}

	public int AmountSmelted(ResourceInfo smelted)
	{
		return this.AmountCrafted(smelted);
	}

	/// <summary>
	/// The pair passed to the set's constructor serves as its comparer, and a probe with amount 0
	/// looks up the existing entry for the id. A new plant starts at the given amount; otherwise
	/// Increment is called on the stored entry.
	/// </summary>
	public void OnThreshPlant(ResourceInfo info, int amount)
	{
		if (info != null)
		{
			if (!this.threshedPlants.Contains(new ResourceAmountPair(info.uniqueId, 0)))
			{
				this.threshedPlants.Add(new ResourceAmountPair(info.uniqueId, amount));
				return;
			}
			foreach (ResourceAmountPair resourceAmountPair in this.threshedPlants)
			{
				if (resourceAmountPair.resourceId == info.uniqueId)
				{
					resourceAmountPair.Increment(amount);
				}
			}
		}
	}

	public bool HasThreshedPlant(ResourceInfo targetPlant, int amount)
	{
		if (targetPlant != null)
		{
			foreach (ResourceAmountPair resourceAmountPair in this.threshedPlants)
			{
				if (resourceAmountPair.resourceId == targetPlant.uniqueId)
				{
					return resourceAmountPair.amount >= amount;
				}
			}
		}
		return false;
	}

	public int AmountThreshed(ResourceInfo targetPlant)
	{
		if (targetPlant != null)
		{
			foreach (ResourceAmountPair resourceAmountPair in this.threshedPlants)
			{
				if (resourceAmountPair.resourceId == targetPlant.uniqueId)
				{
					return resourceAmountPair.amount;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// A null plant asks whether any planter is growing anything this frame.
	/// </summary>
	public bool IsPlanterGrowing(ResourceInfo targetPlant)
	{
		return (targetPlant != null) ? this.plantsGrowingThisFrame.Contains(targetPlant.uniqueId) : (this.plantsGrowingThisFrame.Count > 0);
	}

	/// <summary>
	/// Uses the same lookup pattern as OnThreshPlant, but each call counts 1.
	/// </summary>
	public void OnGrowPlant(int plandId)
	{
		if (!this.grownPlants.Contains(new ResourceAmountPair(plandId, 0)))
		{
			this.grownPlants.Add(new ResourceAmountPair(plandId, 1));
			return;
		}
		foreach (ResourceAmountPair resourceAmountPair in this.grownPlants)
		{
			if (resourceAmountPair.resourceId == plandId)
			{
				resourceAmountPair.Increment(1);
			}
		}
	}

	public bool HasGrownPlant(ResourceInfo targetPlant, int amount)
	{
		if (targetPlant != null)
		{
			foreach (ResourceAmountPair resourceAmountPair in this.grownPlants)
			{
				if (resourceAmountPair.resourceId == targetPlant.uniqueId)
				{
					return resourceAmountPair.amount >= amount;
				}
			}
		}
		return false;
	}

	public int AmountGrown(ResourceInfo targetPlant)
	{
		if (targetPlant != null)
		{
			foreach (ResourceAmountPair resourceAmountPair in this.grownPlants)
			{
				if (resourceAmountPair.resourceId == targetPlant.uniqueId)
				{
					return resourceAmountPair.amount;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Creates the per-machine-type set on first use, inserts a zero entry for an unseen resource,
	/// and then increments it. The first deposit therefore yields 1.
	/// </summary>
	public void IncrementResourceDepositedCount(MachineTypeEnum type, int resourceId)
	{
		HashSet<ResourceAmountPair> hashSet;
		if (!this.resourceDepositedCount.TryGetValue(type, out hashSet))
		{
			hashSet = new HashSet<ResourceAmountPair>(new ResourceAmountPair(-1, 0));
			this.resourceDepositedCount.Add(type, hashSet);
		}
		if (!hashSet.Contains(new ResourceAmountPair(resourceId, 0)))
		{
			hashSet.Add(new ResourceAmountPair(resourceId, 0));
		}
		foreach (ResourceAmountPair resourceAmountPair in this.resourceDepositedCount[type])
		{
			if (resourceAmountPair.resourceId == resourceId)
			{
				resourceAmountPair.Increment(1);
			}
		}
	}

	/// <summary>
	/// With info, compares that resource's count. With null info, sums every resource deposited
	/// into the type. For example, with {A: 3, B: 2}, null info and amount 5, the result is true.
	/// An unused machine type gives false.
	/// </summary>
	public bool HasDepositedNumberOfResourcesIntoMachine(MachineTypeEnum type, ResourceInfo info, int amount)
	{
		HashSet<ResourceAmountPair> hashSet;
		if (this.resourceDepositedCount.TryGetValue(type, out hashSet))
		{
			int num = 0;
			foreach (ResourceAmountPair resourceAmountPair in hashSet)
			{
				if (info != null)
				{
					if (resourceAmountPair.resourceId == info.uniqueId)
					{
						num = resourceAmountPair.amount;
					}
				}
				else
				{
					num += resourceAmountPair.amount;
				}
			}
			return num >= amount;
		}
		return false;
	}

	public void IncrementInitiatedResourceCrafting(int resourceInfoUniqueId)
	{
		int num;
		this.craftingInitiatedCount.TryGetValue(resourceInfoUniqueId, out num);
		this.craftingInitiatedCount[resourceInfoUniqueId] = num + 1;
	}

	/// <summary>
	/// info must not be null; it is dereferenced for its id.
	/// </summary>
	public bool HasInitiatedCraftingResource(ResourceInfo info, int amount)
	{
		int num;
		return this.craftingInitiatedCount.TryGetValue(info.uniqueId, out num) && num >= amount;
	}

	public bool HasDialoguePlayed(NarrativeEntryData entry)
	{
		return entry != null && this.dialogueEntriesPlayed.Contains(entry.uniqueId);
	}

	internal void DialogueEntryPlayed(NarrativeEntryData entry)
	{
		this.dialogueEntriesPlayed.Add(entry.uniqueId);
	}

	public void OnUnlockTechThisFrame(int unlockId)
	{
		this.unlocksActivatedThisFrame.Add(unlockId);
	}

	public bool HasActivatedTechThisFrame(Unlock unlock)
	{
		return this.unlocksActivatedThisFrame.Contains(unlock.uniqueId);
	}

	public void OnSkyHookDistanceTravelled(float amount)
	{
		this._skyhookDistanceTravelled += amount;
	}

	public void OnWaterWheelGeneratedPower(float amount)
	{
		this._waterWheelGeneratedPower += amount;
	}

	/// <summary>
	/// craftedCount is neither saved nor cleared by ResetAllProgress, so it counts only since this
	/// component started.
	/// </summary>
	public void OnCraftResource(int resId, int amount)
	{
		int num;
		this.craftedCount.TryGetValue(resId, out num);
		this.craftedCount[resId] = num + amount;
	}

	public int CraftedResourceCount(ResourceInfo info)
	{
		int result;
		this.craftedCount.TryGetValue(info.uniqueId, out result);
		return result;
	}

	public void OnCraftResourceFromRaw(int resId)
	{
		int num;
		this.craftedFromRawCount.TryGetValue(resId, out num);
		this.craftedFromRawCount[resId] = num + 1;
	}

	/// <summary>
	/// Same pattern as HasInitiatedCraftingResource, over craft-from-raw counts.
	/// </summary>
	public bool HasInitiatedCraftingResourceFromRaw(ResourceInfo info, int amount)
	{
		int num;
		return this.craftedFromRawCount.TryGetValue(info.uniqueId, out num) && num >= amount;
	}

	public void OnPickupResource(ResourceInfo resourceInfo)
	{
		this.resourcesPickedUpThisFrame.Add(resourceInfo);
	}

	public bool DidPlayerPickupResource(ResourceInfo resourceInfo)
	{
		// Per-frame only; cleared after each evaluation.
		return this.resourcesPickedUpThisFrame.Contains(resourceInfo);
	}

	public void OnCraftRecipe(SchematicsRecipeData recipe)
	{
		int num;
		this.craftedFromRecipes.TryGetValue(recipe.uniqueId, out num);
		this.craftedFromRecipes[recipe.uniqueId] = num + 1;
	}

	public int GetCraftedWithRecipeCount(SchematicsRecipeData recipe)
	{
		int result;
		this.craftedFromRecipes.TryGetValue(recipe.uniqueId, out result);
		return result;
	}

	public bool HasOpenedMenu(QuestStatusAction.QuestMenus menu)
	{
		// Indexes by the enum's integer value, so the enum values must stay within 0 to count - 1,
		// because the array is sized by the number of enum names.
		return this.hasOpenedMenu[(int)menu];
	}

	public void OnOpenMenu(QuestStatusAction.QuestMenus menu)
	{
		// A client notifies the host only on the first opening since the last quest start, and
		// only if some active quest cares about that menu.
		if (!this.hasOpenedMenu[(int)menu] && NetworkConnector.IsClient)
		{
			bool flag = false;
			using (HashSet<int>.Enumerator enumerator = this.activeQuestIds.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					int key = enumerator.Current;
					if (this._questsToIds[key].CaresAboutMenu(menu))
					{
						flag = true;
						break;
					}
				}
			}
			if (flag)
			{
				NetworkMessageRelay.instance.SendNetworkAction(new QuestStatusAction
				{
					questCompleted = QuestStatusAction.ClientAuthQuests.OpenMenu,
					extraData = (int)menu
				});
			}
		}
		this.hasOpenedMenu[(int)menu] = true;
	}

	private void ResetOpenMenus()
	{
		for (int i = 0; i < this.hasOpenedMenu.Length; i++)
		{
			this.hasOpenedMenu[i] = false;
		}
	}

	/// <summary>
	/// Picks the first active quest, in set order, whose highlight resolves to a UI component, and
	/// positions the overlay on it. A CraftingRecipe highlight is suppressed once that recipe is in
	/// the crafting queue, until a different quest takes over the highlight.
	/// </summary>
	private void UpdateUIHighlight()
	{
		Component component = null;
		int num = -1;
		if (!SettingsMenu.disableTutorialUI)
		{
			foreach (int key in this.activeQuestIds)
			{
				QuestData questData = this._questsToIds[key];
				QuestData.QuestUIHighlight uiHighlight = questData.uiHighlight;
				if (uiHighlight != null && uiHighlight.Type != QuestData.EUIHighlightType.None)
				{
					switch (uiHighlight.Type)
					{
					case QuestData.EUIHighlightType.OpenMenu:
						component = this.GetHighlightToOpenMenu(uiHighlight.MenuToOpen);
						break;
					case QuestData.EUIHighlightType.CraftingRecipe:
						// The flag is sticky for the current highlighted quest and is cleared
						// below when the quest changes.
						if (!this._didCraftCurrentTarget && Player.instance.crafting.craftingQueue.DoesContain(uiHighlight.RecipeToHighlight))
						{
							this._didCraftCurrentTarget = true;
						}
						component = this.GetHighlightForCraftingRecipe(uiHighlight.RecipeToHighlight);
						break;
					case QuestData.EUIHighlightType.TechTreeItem:
						component = this.GetHighlightForTechTreeUnlock(uiHighlight.TechTreeToHighlight);
						break;
					case QuestData.EUIHighlightType.ButtonPrompt:
						component = this.GetHighlightForButtonPrompt(uiHighlight.ButtonPrompt, uiHighlight.ButtonPromptBuildCondition);
						break;
					}
					// A quest whose highlight resolves to nothing is skipped, so a later quest can
					// take over.
					if (component != null)
					{
						num = key;
						break;
					}
				}
			}
		}
		// A change of highlighted quest, including to -1 for none, clears the crafted flag.
		if (num != this._highlightedQuest)
		{
			this._highlightedQuest = num;
			this._didCraftCurrentTarget = false;
		}
		if (!this._didCraftCurrentTarget && component != null)
		{
			// A new target or a re-enabled canvas restarts the pulse timer. Iteration -1 ensures
			// the first pulse is treated as new and, since 0 modulo the cycle count is 0, shakes.
			if (!this._highlightCanvas.enabled || component != this._highlightedElement)
			{
				this._highlightCanvas.enabled = true;
				this._highlightPulseStartTime = Time.unscaledTime;
				this._highlightPulseIteration = -1;
				// The parent canvas and scroll rect are looked up only for an active element;
				// otherwise the earlier ones are kept.
				if (component.gameObject.activeInHierarchy)
				{
					this._highlightedElementCanvas = component.GetComponentInParent<Canvas>(true);
					this._highlightedElementScrollRect = component.GetComponentInParent<ScrollRect>(true);
					this._highlightCanvas.worldCamera = this._highlightedElementCanvas.worldCamera;
				}
			}
			this.HighlightUIElement(component);
			return;
		}
		this._highlightCanvas.enabled = false;
	}

	/// <summary>
	/// Resolves in stages. First comes the crafting menu icon while that menu is closed, then the
	/// filter tab if the wrong filter is selected, and finally the recipe slot, which may be null
	/// and logs a warning.
	/// </summary>
	private Component GetHighlightForCraftingRecipe(ResourceInfo resourceInfo)
	{
		Component component = this.GetHighlightToOpenMenu(QuestStatusAction.QuestMenus.Crafting);
		if (component != null)
		{
			return component;
		}
		RecipePageUI recipePage = UIManager.instance.inventoryCraftingMenu.recipePage;
		if (resourceInfo.headerFilterType != recipePage.FilterUI.currentTag)
		{
			int indexForFilter = recipePage.FilterUI.GetIndexForFilter(resourceInfo.headerFilterType);
			return recipePage.FilterUI.GetTabHeader(indexForFilter);
		}
		RecipeSlotUI resourceSlotUI = recipePage.GetResourceSlotUI(resourceInfo);
		if (resourceSlotUI == null)
		{
			Debug.LogWarning("[QuestHighlight] Crafting Item doesn't exist in recipe page: " + resourceInfo.name, resourceInfo);
		}
		return resourceSlotUI;
	}

	/// <summary>
	/// Resolves in stages. First comes the research menu icon while that menu is closed, then the
	/// means of reaching the unlock's category, then the node itself.
	/// </summary>
	private Component GetHighlightForTechTreeUnlock(Unlock unlock)
	{
		Component component = this.GetHighlightToOpenMenu(QuestStatusAction.QuestMenus.Research);
		if (component != null)
		{
			return component;
		}
		TechTreeUI techTreeMenu = UIManager.instance.techTreeMenu;
		if (techTreeMenu.SelectedCategory != unlock.category)
		{
			if (FlowManager.instance.useController)
			{
				// On a controller it points at the previous or next prompt. For example, with
				// category 3 selected and a target of 1 it points at previous; with a target of 5,
				// at next.
				if (techTreeMenu.SelectedCategory >= unlock.category)
				{
					return techTreeMenu.ControllerPrevPrompt;
				}
				return techTreeMenu.ControllerNextPrompt;
			}
			else
			{
				TechTreeCategoryButton categoryButton = techTreeMenu.GetCategoryButton(unlock.category);
				return categoryButton;
			}
		}
		else
		{
			TechTreeNode nodeByUnlock = techTreeMenu.GridUI.GetNodeByUnlock(unlock);
			if (nodeByUnlock == null)
			{
				Debug.LogWarning("[QuestHighlight] Tech Unlock doesn't exist in Tech Tree: " + unlock.name, unlock);
			}
			return nodeByUnlock;
		}
	}

	/// <summary>
	/// Returns nothing while the HUD is hidden. With a builder list, it also requires construction
	/// mode with one of the listed builders. A conveyor builder must additionally have at least 2
	/// belts placed.
	/// </summary>
	private Component GetHighlightForButtonPrompt(string buttonPromptName, List<BuilderInfo> builderInfoSpecifier)
	{
		if (!UIManager.instance.hud.isVisible)
		{
			return null;
		}
		if (builderInfoSpecifier != null)
		{
			if (Player.instance.builder.CurrentConstructionMode != PlayerBuilder.ConstructionMode.Construction)
			{
				return null;
			}
			if (!builderInfoSpecifier.Contains(Player.instance.builder.CurrentBuilderInfo))
			{
				return null;
			}
			if (Player.instance.builder.CurrentBuilderInfo.builderType == BuilderInfo.BuilderType.ConveyorBuilder && (Player.instance.builder.CurrentBuilder as ConveyorBuilder).curBeltCount < 2)
			{
				return null;
			}
		}
		ButtonPromptUI buttonMappingByName = UIManager.instance.hud.GetButtonMappingByName(buttonPromptName);
		if (buttonMappingByName == null)
		{
			Debug.LogWarning("[QuestHighlight] Button Prompt doesn't exist in UI: " + buttonPromptName);
		}
		return buttonMappingByName;
	}

	/// <summary>
	/// Returns null once the menu is open, so callers move on to an element inside the menu;
	/// unknown menu types also give null.
	/// </summary>
	private Component GetHighlightToOpenMenu(QuestStatusAction.QuestMenus menuType)
	{
		CarouselMenu menuFromType = this.GetMenuFromType(menuType);
		if (menuFromType == null)
		{
			return null;
		}
		if (menuFromType.isOpen)
		{
			return null;
		}
		return menuFromType.menuIconUI;
	}

	/// <summary>
	/// Menu types without an entry here return null.
	/// </summary>
	private CarouselMenu GetMenuFromType(QuestStatusAction.QuestMenus menu)
	{
		switch (menu)
		{
		case QuestStatusAction.QuestMenus.Log:
			return UIManager.instance.logMenu;
		case QuestStatusAction.QuestMenus.Journal:
			return UIManager.instance.journalMenu;
		case QuestStatusAction.QuestMenus.Research:
			return UIManager.instance.techTreeMenu;
		case QuestStatusAction.QuestMenus.Crafting:
			return UIManager.instance.inventoryCraftingMenu;
		case QuestStatusAction.QuestMenus.DataBank:
			return UIManager.instance.narrativeDatabase;
		case QuestStatusAction.QuestMenus.Map:
			return UIManager.instance.mapMenu;
		case QuestStatusAction.QuestMenus.Power:
			return UIManager.instance.powerMenu;
		default:
			return null;
		}
	}

	/// <summary>
	/// Lays the overlay over the target each frame. It shows an edge indicator instead when the
	/// target sits inside an overflowing scroll view but outside its viewport.
	/// </summary>
	private void HighlightUIElement(Component highlightTarget)
	{
		RectTransform rectTransform = highlightTarget.transform as RectTransform;
		bool flag = false;
		this._highlightedElement = highlightTarget;
		if (this._highlightedElementCanvas != null)
		{
			// The overlay canvas sorts one above the target's canvas and mirrors its enabled
			// state.
			this._highlightCanvas.sortingOrder = this._highlightedElementCanvas.sortingOrder + 1;
			this._highlightCanvas.enabled = this._highlightedElementCanvas.enabled;
		}
		if (this._highlightCanvas.enabled && !rectTransform.gameObject.activeInHierarchy)
		{
			this._highlightCanvas.enabled = false;
		}
		// The viewport check only runs when the scroll content is taller than its viewport.
		if (this._highlightCanvas.enabled && this._highlightedElementScrollRect != null && this._highlightedElementScrollRect.content.rect.height > this._highlightedElementScrollRect.viewport.rect.height)
		{
			Vector2 vector = rectTransform.position;
			Vector4 zero = Vector4.zero;
			zero.x = -1000f;
			// The containment test uses padding of -1000 on x and a vertical shift of (pivot.y -
			// 0.5) times the element height. For example, a pivot of 1 and a height of 40 shift it
			// by 20.
			zero.y = (rectTransform.pivot.y - 0.5f) * rectTransform.rect.height;
			flag = !RectTransformUtility.RectangleContainsScreenPoint(this._highlightedElementScrollRect.viewport, vector, null, zero);
			if (flag)
			{
				// A target below the viewport puts the indicator at the bottom edge, pointing
				// normally. Otherwise the indicator stays at the viewport's pivot, rotated 180
				// degrees.
				bool flag2 = rectTransform.position.y < this._highlightedElementScrollRect.viewport.position.y;
				// Horizontal shift equals the viewport width times the pivot difference between
				// indicator and viewport. For example, a width of 300 with pivots 0.5 and 0 gives
				// 150.
				float x = this._highlightedElementScrollRect.viewport.rect.width * (this._highlightScrollRect.pivot.x - this._highlightedElementScrollRect.viewport.pivot.x);
				float height;
				if (!flag2)
				{
					height = 0f;
				}
				else
				{
					// Moves the indicator down by height times pivot.y. For example, a height of
					// 400 with a pivot of 1 moves it 400.
					height = -this._highlightedElementScrollRect.viewport.rect.height * this._highlightedElementScrollRect.viewport.pivot.y;
				}
				float y = height;
				this._highlightScrollRect.position = this._highlightedElementScrollRect.viewport.position;
				this._highlightScrollRect.anchoredPosition += new Vector2(x, y);
				this._highlightScrollRect.localEulerAngles = new Vector3(0f, 0f, (flag2 ? 0f : 180f));
				// The indicator spans the scroll content's width.
				this._highlightScrollRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this._highlightedElementScrollRect.content.rect.width);
			}
		}
		this._highlightElement.gameObject.SetActive(!flag);
		this._highlightScrollRect.gameObject.SetActive(flag);
		if (flag)
		{
			// Maps the sine to 0 to 1, so the indicator's vertical scale swings between 1 and
			// _highlightScrollRectScale, for example between 1 and 1.2.
			float num = (Mathf.Sin(Time.unscaledTime * this._highlightScrollRectScaleSpeed) + 1f) * 0.5f;
			float num2 = Mathf.Lerp(1f, this._highlightScrollRectScale, num);
			this._highlightScrollRect.transform.localScale = new Vector3(1f, num2, 1f);
			return;
		}
		float num3 = Time.unscaledTime - this._highlightPulseStartTime;
		// Phase within the current pulse and the pulse count so far. For example, with a duration
		// of 0.5 and 1.3 seconds elapsed, the phase is 0.6 and the iteration is 2.
		float num4 = num3 % this._highlightPulseDuration / this._highlightPulseDuration;
		int num5 = (num3 > 0f) ? Mathf.FloorToInt(num3 / this._highlightPulseDuration) : 0;
		if (num5 != this._highlightPulseIteration)
		{
			this._highlightPulseIteration = num5;
			// Shakes on every _highlightShakeCycles-th pulse. With 2, pulses 0, 2, 4 and so on
			// shake.
			if (num5 % this._highlightShakeCycles == 0)
			{
				UIManager.instance.Shake(rectTransform, this._highlightShakeIntensity);
			}
		}
		this._highlightElement.pivot = rectTransform.pivot;
		this._highlightElement.position = rectTransform.position;
		// Subtracting the target's current shake offset keeps the overlay at the target's unshaken
		// place.
		this._highlightElement.anchoredPosition -= UIManager.instance.GetShakeValueForElement(rectTransform);
		this._highlightElement.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectTransform.rect.width);
		this._highlightElement.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rectTransform.rect.height);
		for (int i = 0; i < this._highlightAnimations.Length; i++)
		{
			// Each animation evaluates its curve at the pulse phase and lerps From to To, then
			// writes the result to whichever targets are set.
			float t = this._highlightAnimations[i].Curve.Evaluate(num4);
			Vector3 vector2 = Vector3.Lerp(this._highlightAnimations[i].From, this._highlightAnimations[i].To, t);
			if (this._highlightAnimations[i].TargetFade != null)
			{
				this._highlightAnimations[i].TargetFade.alpha = vector2.x;
			}
			if (this._highlightAnimations[i].TargetScale != null)
			{
				this._highlightAnimations[i].TargetScale.localScale = vector2;
			}
			if (this._highlightAnimations[i].TargetSize != null)
			{
				// Size offsets are set symmetrically, growing or shrinking the target by the
				// vector on each side.
				this._highlightAnimations[i].TargetSize.offsetMin = -vector2;
				this._highlightAnimations[i].TargetSize.offsetMax = vector2;
			}
			if (this._highlightAnimations[i].TargetPosition != null)
			{
				this._highlightAnimations[i].TargetPosition.anchoredPosition = vector2;
			}
			if (this._highlightAnimations[i].TargetImageSliceSize != null)
			{
				this._highlightAnimations[i].TargetImageSliceSize.pixelsPerUnitMultiplier = vector2.x;
			}
		}
	}

	/// <summary>
	/// Replaces tracked state with the save's contents, and a null save changes nothing. Each list
	/// is stored as SerializableVector3Int entries whose x is an id and whose y is a value.
	/// </summary>
	public void LoadQuestState(SaveState.QuestTrackingSaveInfo questSave)
	{
		if (questSave == null)
		{
			return;
		}
		this.enteredTriggerZoneTags = new HashSet<string>();
		if (questSave.enteredTriggerZoneTags != null)
		{
			foreach (string item in questSave.enteredTriggerZoneTags)
			{
				this.enteredTriggerZoneTags.Add(item);
			}
		}
		this.exitedTriggerZoneTags = new HashSet<string>();
		if (questSave.exitedTriggerZoneTags != null)
		{
			foreach (string tag in questSave.exitedTriggerZoneTags)
			{
				this.exitedTriggerZoneTags.Add(tag);
			}
		}
		this.questMarkers = new HashSet<string>();
		this.questMarkersThisFrame = new HashSet<string>();
		if (questSave.questMarkers != null)
		{
			foreach (string marker in questSave.questMarkers)
			{
				this.questMarkers.Add(marker);
			}
		}
		this.tapWiresScanned = questSave.tapWiresScanned;
		this.tapWiresInserted = new HashSet<int>();
		if (questSave.tapWiresInserted != null)
		{
			foreach (int wireId in questSave.tapWiresInserted)
			{
				this.tapWiresInserted.Add(wireId);
			}
		}
		this.hasLookedAround = questSave.hasLookedAround;
		this.hasWalked = questSave.hasWalked;
		this.hasSprinted = questSave.hasSprinted;
		this.hasJumped = questSave.hasJumped;
		this.hasTriggeredAlternateDialogue = questSave.hasTriggeredAlternateDialogue;
		this.hasNavigatedToolbarHorizontal = questSave.hasNavigatedToolbarHorizontal;
		this.hasNavigatedToolbarVertical = questSave.hasNavigatedToolbarVertical;
		this.hasInteractedWithResearchPedestal = questSave.hasInteractedWithResearchPedestal;
		this.HasRotatedBelt = questSave.hasRotatedBelt;
		this.HasUsedVerticalBelt = questSave.hasUsedVerticalBelt;
		this.inspectedMachineInfos = new HashSet<BuilderInfo>();
		if (questSave.inspectedMachineInfos != null)
		{
			foreach (int id in questSave.inspectedMachineInfos)
			{
				// Ids that no longer resolve to a BuilderInfo add null to the set.
				this.inspectedMachineInfos.Add(SaveState.GetResInfoFromId(id) as BuilderInfo);
			}
		}
		this.usedTools = new HashSet<EquippableResourceInfo>();
		if (questSave.usedTools != null)
		{
			foreach (int id2 in questSave.usedTools)
			{
				this.usedTools.Add(SaveState.GetResInfoFromId(id2) as EquippableResourceInfo);
			}
		}
		this.builtMachines = new HashSet<BuilderInfo>();
		if (questSave.builtMachines != null)
		{
			foreach (int id3 in questSave.builtMachines)
			{
				this.builtMachines.Add(SaveState.GetResInfoFromId(id3) as BuilderInfo);
			}
		}
		this.hasMinedOreWithPickaxe = questSave.hasMinedOreWithPickaxe;
		this.questStartTimestamps = new Dictionary<int, int>();
		if (questSave.questStartTimeStamps != null)
		{
			foreach (SerializableVector3Int serializableVector3Int in questSave.questStartTimeStamps)
			{
				// Only start times are restored; finish times stay as they were.
				this.questStartTimestamps.Add(serializableVector3Int.x, serializableVector3Int.y);
			}
		}
		this.drillSuccesses = new HashSet<DrillStats>();
		if (questSave.drillSuccesses != null)
		{
			foreach (SerializableVector3Int serializableVector3Int2 in questSave.drillSuccesses)
			{
				this.drillSuccesses.Add(new DrillStats(SaveState.GetResInfoFromId(serializableVector3Int2.x), serializableVector3Int2.y));
			}
		}
		this.veinsDepletedPerResource = new Dictionary<int, int>();
		if (questSave.veinsDepletedPerResource != null)
		{
			foreach (SerializableVector3Int serializableVector3Int3 in questSave.veinsDepletedPerResource)
			{
				this.veinsDepletedPerResource.Add(serializableVector3Int3.x, serializableVector3Int3.y);
			}
		}
		this.lifetimeMachinesBuilt = new Dictionary<int, int>();
		if (questSave.lifetimeMachinesBuilt != null)
		{
			foreach (SerializableVector3Int serializableVector3Int4 in questSave.lifetimeMachinesBuilt)
			{
				this.lifetimeMachinesBuilt.Add(serializableVector3Int4.x, serializableVector3Int4.y);
			}
		}
		this.assemblerCrafted = new HashSet<AssemblerStats>();
		if (questSave.assemblerCrafted != null)
		{
			foreach (SerializableVector3Int serializableVector3Int5 in questSave.assemblerCrafted)
			{
				this.assemblerCrafted.Add(new AssemblerStats(SaveState.GetResInfoFromId(serializableVector3Int5.x), serializableVector3Int5.y));
			}
		}
		this.craftedFromRecipes = new Dictionary<int, int>();
		if (questSave.recipesCrafted != null)
		{
			foreach (SerializableVector3Int serializableVector3Int6 in questSave.recipesCrafted)
			{
				this.craftedFromRecipes.Add(serializableVector3Int6.x, serializableVector3Int6.y);
			}
		}
		this.threshedPlants = new HashSet<ResourceAmountPair>(new ResourceAmountPair(-1, 0));
		if (questSave.threshedPlants != null)
		{
			foreach (SerializableVector3Int serializableVector3Int7 in questSave.threshedPlants)
			{
				this.threshedPlants.Add(new ResourceAmountPair(serializableVector3Int7.x, serializableVector3Int7.y));
			}
		}
		this.grownPlants = new HashSet<ResourceAmountPair>(new ResourceAmountPair(-1, 0));
		if (questSave.grownPlants != null)
		{
			foreach (SerializableVector3Int serializableVector3Int8 in questSave.grownPlants)
			{
				this.grownPlants.Add(new ResourceAmountPair(serializableVector3Int8.x, serializableVector3Int8.y));
			}
		}
		this.unstartedQuestData.Clear();
		this.activeQuestIds.Clear();
		this.completedQuestIds.Clear();
		// When either quest list is missing, every quest becomes unstarted and the method returns.
		// Later fields such as deposits, crafting counts, dialogue, distances and charges then
		// keep their earlier values, and no validation runs.
		if (questSave.inProgressQuests == null || questSave.finishedQuests == null)
		{
			int i = 0;
			int count = this._tutorialDefines.questData.Count;
			while (i < count)
			{
				this.unstartedQuestData.Add(this._tutorialDefines.questData[i].uniqueId);
				i++;
			}
			return;
		}
		foreach (QuestData questData in TutorialDefines.instance.questData)
		{
			// Finished takes precedence over in-progress if an id appears in both lists.
			if (questSave.finishedQuests.Contains(questData.uniqueId))
			{
				this.completedQuestIds.Add(questData.uniqueId);
			}
			else if (questSave.inProgressQuests.Contains(questData.uniqueId))
			{
				this.activeQuestIds.Add(questData.uniqueId);
			}
			else
			{
				this.unstartedQuestData.Add(questData.uniqueId);
			}
		}
		// Deposit entries carry the machine type in x, the resource id in y and the count in z.
		this.resourceDepositedCount = new Dictionary<MachineTypeEnum, HashSet<ResourceAmountPair>>(default(EnumComparerMachineType));
		if (questSave.resourcesDepositedInMachines != null)
		{
			foreach (SerializableVector3Int serializableVector3Int9 in questSave.resourcesDepositedInMachines)
			{
				HashSet<ResourceAmountPair> hashSet;
				if (this.resourceDepositedCount.TryGetValue((MachineTypeEnum)serializableVector3Int9.x, out hashSet))
				{
					hashSet.Add(new ResourceAmountPair(serializableVector3Int9.y, serializableVector3Int9.z));
				}
				else
				{
					HashSet<ResourceAmountPair> hashSet2 = new HashSet<ResourceAmountPair>(new ResourceAmountPair(-1, 0));
					hashSet2.Add(new ResourceAmountPair(serializableVector3Int9.y, serializableVector3Int9.z));
					this.resourceDepositedCount.Add((MachineTypeEnum)serializableVector3Int9.x, hashSet2);
				}
			}
		}
		this.craftingInitiatedCount = new Dictionary<int, int>();
		if (questSave.resourcesCraftInitiated != null)
		{
			foreach (SerializableVector3Int serializableVector3Int10 in questSave.resourcesCraftInitiated)
			{
				this.craftingInitiatedCount.Add(serializableVector3Int10.x, serializableVector3Int10.y);
			}
		}
		this.craftedFromRawCount = new Dictionary<int, int>();
		if (questSave.resourcesCraftedFromRaw != null)
		{
			foreach (SerializableVector3Int serializableVector3Int11 in questSave.resourcesCraftedFromRaw)
			{
				this.craftedFromRawCount.Add(serializableVector3Int11.x, serializableVector3Int11.y);
			}
		}
		this.dialogueEntriesPlayed = new HashSet<int>();
		if (questSave.dialogueEntriesPlayed != null)
		{
			foreach (int item5 in questSave.dialogueEntriesPlayed)
			{
				this.dialogueEntriesPlayed.Add(item5);
			}
		}
		this._skyhookDistanceTravelled = questSave.skyhookDistancetravelled;
		this._waterWheelGeneratedPower = questSave.waterWheelGeneratedPower;
		this.ChargesDetonated = questSave.chargesDetonated;
		// The unstarted pass clears and rebuilds the wake lists. The active pass keeps what the
		// unstarted pass left, but still drops invalid active quests and runs Init on the rest.
		this.ValidateQuests(this.unstartedQuestData, true);
		this.ValidateQuests(this.activeQuestIds, false);
		// Runs last so that dialogueEntriesPlayed is already loaded.
		this.TapWireBackwardsCompatibilityHelper();
	}

	/// <summary>
	/// For save format 6 or below, rebuilds tap wire progress from dialogue that has been played or
	/// queued, but only when no progress is stored.
	/// </summary>
	private void TapWireBackwardsCompatibilityHelper()
	{
		if (SaveState.curSaveFormatVersion <= 6)
		{
			GameDefines instance = GameDefines.instance;
			List<int> queuedDialogue = GameState.instance.saveState.queuedDialogue;
			bool flag = false;
			if (this.tapWiresScanned == 0)
			{
				// Scans tracking chains from the last index down. The first chain containing a
				// played or queued entry sets the count to index + 1, so a match at index 2 gives
				// 3. The while loop stops before a chain's final entry.
				for (int i = instance.tapWireScanCountTrackingDialogue.Length - 1; i >= 0; i--)
				{
					NarrativeEntryData next = instance.tapWireScanCountTrackingDialogue[i];
					while (next.next != null && !flag)
					{
						if (this.dialogueEntriesPlayed.Contains(next.uniqueId) || queuedDialogue.Contains(next.uniqueId))
						{
							this.tapWiresScanned = i + 1;
							flag = true;
						}
						next = next.next;
					}
					if (flag)
					{
						break;
					}
				}
			}
			if (this.tapWiresInserted.Count == 0)
			{
				// Each head entry that was played or queued marks wire j + 1 as inserted, so index
				// 0 marks wire 1.
				for (int j = 0; j < instance.tapWireInsertedCountTrackingDialogue.Length; j++)
				{
					NarrativeEntryData next = instance.tapWireInsertedCountTrackingDialogue[j];
					if (this.dialogueEntriesPlayed.Contains(next.uniqueId) || queuedDialogue.Contains(next.uniqueId))
					{
						this.tapWiresInserted.Add(j + 1);
					}
				}
			}
		}
	}

	/// <summary>
	/// For save formats below 5, reconciles log entries that were not recorded as played. Entries
	/// logged within 180 play-time units of the save's play time are queued again; older ones are
	/// marked played along with every entry after them in their chain. For example, with play time
	/// 1000, an entry at 900 is queued and one at 700 is marked.
	/// </summary>
	public void HandleMissingLogEntriesFromOldSaveData(List<SerializableVector3Int> logEntries, List<int> queuedDialogue)
	{
		if (SaveState.curSaveFormatVersion < 5)
		{
			int playTime = SaveState.instance.metadata.playTime;
			if (logEntries != null)
			{
				foreach (SerializableVector3Int serializableVector3Int in logEntries)
				{
					int x = serializableVector3Int.x;
					if (!this.dialogueEntriesPlayed.Contains(x))
					{
						NarrativeEntryData narrativeEntryFromId = SaveState.GetNarrativeEntryFromId(x);
						if (playTime - serializableVector3Int.y <= 180)
						{
							// Queuing needs a non-null queue, and an entry already queued is not
							// added twice.
							if (queuedDialogue != null && !queuedDialogue.Contains(x))
							{
								queuedDialogue.Add(x);
								Debug.Log(string.Format("Queuing ('{0}') at {1} for playback due to missing dialogue completion when loading from save", narrativeEntryFromId, serializableVector3Int.y), narrativeEntryFromId);
							}
						}
						else
						{
							for (NarrativeEntryData narrativeEntryData = narrativeEntryFromId; narrativeEntryData != null; narrativeEntryData = narrativeEntryData.next)
							{
								Debug.Log(string.Format("Marking'{0}' at {1} as completed due to missing dialogue completion when loading from save", narrativeEntryData, serializableVector3Int.y), narrativeEntryData);
								this.dialogueEntriesPlayed.Add(narrativeEntryData.uniqueId);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Writes the same fields LoadQuestState reads, using the same x-id and y-value layout. Quest
	/// finish timestamps, per-frame data and the achievement step record are not written.
	/// </summary>
	public void SaveQuestState(SaveState.QuestTrackingSaveInfo questSave)
	{
		questSave.enteredTriggerZoneTags = new List<string>(this.enteredTriggerZoneTags);
		questSave.exitedTriggerZoneTags = new List<string>(this.exitedTriggerZoneTags);
		questSave.questMarkers = new List<string>(0);
		foreach (string item in this.questMarkers)
		{
			questSave.questMarkers.Add(item);
		}
		questSave.tapWiresScanned = this.tapWiresScanned;
		questSave.tapWiresInserted = new List<int>();
		foreach (int item2 in this.tapWiresInserted)
		{
			questSave.tapWiresInserted.Add(item2);
		}
		questSave.hasLookedAround = this.hasLookedAround;
		questSave.hasWalked = this.hasWalked;
		questSave.hasSprinted = this.hasSprinted;
		questSave.hasJumped = this.hasJumped;
		questSave.hasTriggeredAlternateDialogue = this.hasTriggeredAlternateDialogue;
		questSave.hasNavigatedToolbarHorizontal = this.hasNavigatedToolbarHorizontal;
		questSave.hasNavigatedToolbarVertical = this.hasNavigatedToolbarVertical;
		questSave.hasInteractedWithResearchPedestal = this.hasInteractedWithResearchPedestal;
		questSave.hasRotatedBelt = this.HasRotatedBelt;
		questSave.hasUsedVerticalBelt = this.HasUsedVerticalBelt;
		questSave.inspectedMachineInfos = new List<int>();
		foreach (BuilderInfo builderInfo in this.inspectedMachineInfos)
		{
			questSave.inspectedMachineInfos.Add(SaveState.GetIdForResInfo(builderInfo));
		}
		questSave.usedTools = new List<int>();
		foreach (EquippableResourceInfo equippableResourceInfo in this.usedTools)
		{
			questSave.usedTools.Add(SaveState.GetIdForResInfo(equippableResourceInfo));
		}
		questSave.builtMachines = new List<int>();
		foreach (BuilderInfo builderInfo2 in this.builtMachines)
		{
			questSave.builtMachines.Add(SaveState.GetIdForResInfo(builderInfo2));
		}
		questSave.lifetimeMachinesBuilt = PlayerQuestSystem.DictionaryToSerializedVector3List(this.lifetimeMachinesBuilt);
		questSave.hasMinedOreWithPickaxe = this.hasMinedOreWithPickaxe;
		questSave.questStartTimeStamps = PlayerQuestSystem.DictionaryToSerializedVector3List(this.questStartTimestamps);
		questSave.drillSuccesses = new List<SerializableVector3Int>();
		foreach (DrillStats drillStats in this.drillSuccesses)
		{
			questSave.drillSuccesses.Add(new SerializableVector3Int(SaveState.GetIdForResInfo(drillStats.resource), drillStats.amountDrilled, 0));
		}
		questSave.veinsDepletedPerResource = PlayerQuestSystem.DictionaryToSerializedVector3List(this.veinsDepletedPerResource);
		questSave.assemblerCrafted = new List<SerializableVector3Int>();
		foreach (AssemblerStats assemblerStats in this.assemblerCrafted)
		{
			questSave.assemblerCrafted.Add(new SerializableVector3Int(SaveState.GetIdForResInfo(assemblerStats.resource), assemblerStats.amountAssembled, 0));
		}
		questSave.recipesCrafted = PlayerQuestSystem.DictionaryToSerializedVector3List(this.craftedFromRecipes);
		questSave.threshedPlants = new List<SerializableVector3Int>();
		foreach (ResourceAmountPair resourceAmountPair in this.threshedPlants)
		{
			questSave.threshedPlants.Add(new SerializableVector3Int(resourceAmountPair.resourceId, resourceAmountPair.amount, 0));
		}
		questSave.grownPlants = new List<SerializableVector3Int>();
		foreach (ResourceAmountPair resourceAmountPair2 in this.grownPlants)
		{
			questSave.grownPlants.Add(new SerializableVector3Int(resourceAmountPair2.resourceId, resourceAmountPair2.amount, 0));
		}
		questSave.inProgressQuests = new List<int>();
		questSave.finishedQuests = new List<int>();
		foreach (int key in this.activeQuestIds)
		{
			QuestData questData = this._questsToIds[key];
			// Quests with negative unique ids are left out of the save.
			if (questData.uniqueId >= 0)
			{
				questSave.inProgressQuests.Add(questData.uniqueId);
			}
		}
		foreach (int key2 in this.completedQuestIds)
		{
			QuestData questData2 = this._questsToIds[key2];
			if (questData2.uniqueId >= 0)
			{
				questSave.finishedQuests.Add(questData2.uniqueId);
			}
		}
		questSave.resourcesDepositedInMachines = new List<SerializableVector3Int>();
		foreach (MachineTypeEnum machineTypeEnum in this.resourceDepositedCount.Keys)
		{
			// Flattens each machine type's set into triples of machine type, resource id and
			// count. A type whose set is empty writes nothing.
			SerializableVector3Int serializableVector3Int = new SerializableVector3Int((int)machineTypeEnum, 0, 0);
			foreach (ResourceAmountPair resourceAmountPair3 in this.resourceDepositedCount[machineTypeEnum])
			{
				serializableVector3Int.y = resourceAmountPair3.resourceId;
				serializableVector3Int.z = resourceAmountPair3.amount;
				questSave.resourcesDepositedInMachines.Add(new SerializableVector3Int(serializableVector3Int.x, serializableVector3Int.y, serializableVector3Int.z));
			}
		}
		questSave.resourcesCraftInitiated = PlayerQuestSystem.DictionaryToSerializedVector3List(this.craftingInitiatedCount);
		questSave.resourcesCraftedFromRaw = PlayerQuestSystem.DictionaryToSerializedVector3List(this.craftedFromRawCount);
		questSave.dialogueEntriesPlayed = new List<int>();
		foreach (int item3 in this.dialogueEntriesPlayed)
		{
			questSave.dialogueEntriesPlayed.Add(item3);
		}
		questSave.skyhookDistancetravelled = this._skyhookDistanceTravelled;
		questSave.waterWheelGeneratedPower = this._waterWheelGeneratedPower;
		questSave.chargesDetonated = this.ChargesDetonated;
	}

	/// <summary>
	/// Packs each key and value into x and y, with z left at 0.
	/// </summary>
	private static List<SerializableVector3Int> DictionaryToSerializedVector3List(in Dictionary<int, int> dictionary)
	{
		List<SerializableVector3Int> list = new List<SerializableVector3Int>(dictionary.Count);
		foreach (KeyValuePair<int, int> keyValuePair in dictionary)
		{
			int key;
			int value;
			keyValuePair.Deconstruct(out key, out value);
			list.Add(new SerializableVector3Int(key, value, 0));
		}
		return list;
	}

	/// <summary>
	/// Looks only at instances whose protection status has its default value. Give and take markers
	/// are copied into this frame's lists and then reset to -1 on the live instance passed by ref,
	/// so each give or take is reported once.
	/// </summary>
	private void CollectInserterActivity(ref InserterInstance activeInstance)
	{
		if (activeInstance.commonInfo.protectionStatus == default)
		{
			if (activeInstance.resourceGivenThisFrame != -1)
			{
				this.insertersThatGaveResourcesThisFrame.Add(activeInstance);
				activeInstance.resourceGivenThisFrame = -1;
			}
			if (activeInstance.resourceTakenThisFrame != -1)
			{
				this.insertersThatTookResourcesThisFrame.Add(activeInstance);
				activeInstance.resourceTakenThisFrame = -1;
			}
			// Filter settings are not reset, so a set filter is reported every frame.
			if (activeInstance.isFilter && activeInstance.filterType != -1)
			{
				this.filterInsertersSetThisFrame.Add(activeInstance.filterType);
			}
		}
	}

	private void CollectPlanterActivity(ref PlanterInstance activeInstance)
	{
		// Only running planters with the default protection status count. Each slot whose state is
		// not the default contributes its plant id once per frame.
		if (activeInstance.commonInfo.protectionStatus == default && activeInstance.isRunning)
		{
			for (int i = 0; i < activeInstance.plantSlots.Length; i++)
			{
				if (activeInstance.plantSlots[i].state != default && !this.plantsGrowingThisFrame.Contains(activeInstance.plantSlots[i].plantId))
				{
					this.plantsGrowingThisFrame.Add(activeInstance.plantSlots[i].plantId);
				}
			}
		}
	}

	/// <summary>
	/// The quest definitions loaded by Start and ResetAllProgress.
	/// </summary>
	[SerializeField]
	private TutorialDefines _tutorialDefines;

	[Header("UI Highlight Settings")]
	[Tooltip("Main canvas to be turned on or off")]
	[SerializeField]
	private Canvas _highlightCanvas;

	[Tooltip("This element will be positioned directly on top of the element we're highlighting")]
	[SerializeField]
	private RectTransform _highlightElement;

	[Tooltip("How long should each pulse last")]
	[SerializeField]
	private float _highlightPulseDuration = 0.5f;

	[Tooltip("How much will the highlighted element shake")]
	[SerializeField]
	private float _highlightShakeIntensity = 0.5f;

	/// <summary>
	/// A value of 0 would make the modulo in HighlightUIElement divide by zero.
	/// </summary>
	[Tooltip("How often will the highlighted element shake.\n1 = every time it pulses.\n2 = every two times it pulses, etc.")]
	[SerializeField]
	private int _highlightShakeCycles = 2;

	[Tooltip("Full set of animations to run")]
	[SerializeField]
	private PlayerQuestSystem.AnimationSetting[] _highlightAnimations = new PlayerQuestSystem.AnimationSetting[0];

	[Header("Highlight - Target out of Screen")]
	[Tooltip("This element will be positioned at the edges of a scroll rect if the highlighted element is out of bounds")]
	[SerializeField]
	private RectTransform _highlightScrollRect;

	[Tooltip("The animation of the scroll rect indicator is a sine wave between 1 and this scale")]
	[SerializeField]
	private float _highlightScrollRectScale = 1.2f;

	[Tooltip("How fast does the sine animation run")]
	[SerializeField]
	private float _highlightScrollRectScaleSpeed = 1f;

	/// <summary>
	/// Holds quest unique ids, resolved through _questsToIds.
	/// </summary>
	private HashSet<int> unstartedQuestData = new HashSet<int>();

	public HashSet<int> activeQuestIds = new HashSet<int>();

	public HashSet<int> completedQuestIds = new HashSet<int>();

	private const int questCheckIntervalInFrames = 1;

	private int questCheckCounter;

	private Dictionary<int, QuestData> _questsToIds = new Dictionary<int, QuestData>();

	private List<QuestData> _shownQuests = new List<QuestData>(32);

	/// <summary>
	/// Last partial-achievement step reported per achievement id; it is neither saved nor reset.
	/// </summary>
	private Dictionary<string, int> lastAchievementProgressNotified = new Dictionary<string, int>();

	/// <summary>
	/// Conditions that are woken whenever a quest starts or completes. ValidateQuests clears this
	/// list when asked to.
	/// </summary>
	public List<ProgressionCondition> wakeOnQuestsChanged = new List<ProgressionCondition>();

	/// <summary>
	/// Conditions that are woken once after any frame in which a machine was built.
	/// </summary>
	public List<ProgressionCondition> wakeOnMachineBuilt = new List<ProgressionCondition>();

	/// <summary>
	/// Scratch lists that EvaluateQuests refills each call so that transitions are applied after
	/// enumeration.
	/// </summary>
	private List<QuestData> readyToStart = new List<QuestData>();

	private List<QuestData> completed = new List<QuestData>();

	private HashSet<string> enteredTriggerZoneTags = new HashSet<string>();

	private HashSet<string> exitedTriggerZoneTags = new HashSet<string>();

	/// <summary>
	/// Zones by tag for the component's lifetime; not saved or reset.
	/// </summary>
	private Dictionary<string, List<TriggerZone>> triggerZonesWithTags = new Dictionary<string, List<TriggerZone>>();

	private HashSet<string> questMarkers = new HashSet<string>();

	private HashSet<string> questMarkersThisFrame = new HashSet<string>();

	public const string TAP_WIRE_SCAN_QUEST_MARKER = "02_SINECoil";

	public const string TAP_WIRE_INSERT_QUEST_MARKER = "02_PULSE_Tapwire_Inserted_";

	private int tapWiresScanned;

	private HashSet<int> tapWiresInserted = new HashSet<int>();

	private bool hasLookedAround;

	private bool hasWalked;

	private bool hasSprinted;

	private bool hasJumped;

	private bool hasTriggeredAlternateDialogue;

	private bool hasNavigatedToolbarHorizontal;

	private bool hasNavigatedToolbarVertical;

	private bool hasInteractedWithResearchPedestal;

	private bool needsMoreCores;

	private bool hasMinedOreWithPickaxe;

	private bool machineBuiltThisFrame;

	private HashSet<BuilderInfo> inspectedMachineInfos = new HashSet<BuilderInfo>();

	private HashSet<EquippableResourceInfo> usedTools = new HashSet<EquippableResourceInfo>();

	private HashSet<BuilderInfo> builtMachines = new HashSet<BuilderInfo>();

	/// <summary>
	/// Builder and variant pairs built this frame; cleared by ResetPerFrameValues.
	/// </summary>
	private List<ValueTuple<BuilderInfo, int>> machinesBuiltThisFrame = new List<ValueTuple<BuilderInfo, int>>();

	private HashSet<BuilderInfo> machinesErasedThisFrame = new HashSet<BuilderInfo>(32);

	/// <summary>
	/// Builder uniqueId mapped to count. Seeded by PopulateLifetimeMachines or from a save.
	/// </summary>
	private Dictionary<int, int> lifetimeMachinesBuilt = new Dictionary<int, int>();

	private HashSet<int> pickaxeMinedMaterialsThisFrame = new HashSet<int>();

	private HashSet<int> pickaxeFailedToMineMaterialsThisFrame = new HashSet<int>();

	private HashSet<int> failedToDrillMaterialThisFrame = new HashSet<int>();

	private HashSet<int> moleFailedToMineMaterialThisFrame = new HashSet<int>();

	private HashSet<int> chargeFailedToMineMaterialThisFrame = new HashSet<int>();

	/// <summary>
	/// One flag per QuestMenus value, cleared whenever a quest starts.
	/// </summary>
	private bool[] hasOpenedMenu = new bool[Enum.GetNames(typeof(QuestStatusAction.QuestMenus)).Length];

	private Dictionary<int, int> questStartTimestamps = new Dictionary<int, int>();

	private Dictionary<int, int> questFinishTimestamps = new Dictionary<int, int>();

	private HashSet<ResourceInfo> equippedItems = new HashSet<ResourceInfo>();

	private HashSet<ResourceInfo> resourcesPickedUpThisFrame = new HashSet<ResourceInfo>();

	private HashSet<DrillStats> drillSuccesses = new HashSet<DrillStats>();

	private Dictionary<int, int> veinsDepletedPerResource = new Dictionary<int, int>();

	private HashSet<AssemblerStats> assemblerCrafted = new HashSet<AssemblerStats>();

	/// <summary>
	/// The pair given to the constructor acts as the set's equality comparer, so lookups go by
	/// resource id.
	/// </summary>
	private HashSet<ResourceAmountPair> threshedPlants = new HashSet<ResourceAmountPair>(new ResourceAmountPair(-1, 0));

	private HashSet<ResourceAmountPair> grownPlants = new HashSet<ResourceAmountPair>(new ResourceAmountPair(-1, 0));

	private List<InserterInstance> insertersThatGaveResourcesThisFrame = new List<InserterInstance>();

	private List<InserterInstance> insertersThatTookResourcesThisFrame = new List<InserterInstance>();

	private List<int> filterInsertersSetThisFrame = new List<int>();

	private List<int> plantsGrowingThisFrame = new List<int>();

	private Dictionary<string, List<Interaction>> questTriggeredInteractions = new Dictionary<string, List<Interaction>>();

	private Dictionary<MachineTypeEnum, Vector3Int> lastBuiltMachines = new Dictionary<MachineTypeEnum, Vector3Int>(default(EnumComparerMachineType));

	private Dictionary<MachineTypeEnum, HashSet<ResourceAmountPair>> resourceDepositedCount = new Dictionary<MachineTypeEnum, HashSet<ResourceAmountPair>>(default(EnumComparerMachineType));

	private Dictionary<int, int> craftedCount = new Dictionary<int, int>();

	private Dictionary<int, int> craftingInitiatedCount = new Dictionary<int, int>();

	private Dictionary<int, int> craftedFromRawCount = new Dictionary<int, int>();

	private Dictionary<int, int> craftedFromRecipes = new Dictionary<int, int>();

	/// <summary>
	/// Referenced quest mapped to the conditions that wait on it, built once in Start.
	/// </summary>
	private Dictionary<QuestData, List<QuestProgressionCondition>> questProgressionDependencies = new Dictionary<QuestData, List<QuestProgressionCondition>>();

	private HashSet<int> dialogueEntriesPlayed = new HashSet<int>();

	private HashSet<int> unlocksActivatedThisFrame = new HashSet<int>();

	/// <summary>
	/// Scratch list reused by ValidateQuests to remove ids after enumeration.
	/// </summary>
	private List<int> _questsToRemove = new List<int>(128);

	private Dictionary<ScanTargetGroup, List<StreamableData>> _scanTargetsPerGroup = new Dictionary<ScanTargetGroup, List<StreamableData>>();

	/// <summary>
	/// Threshold percent mapped to a map from network id to seconds spent at low power.
	/// </summary>
	private Dictionary<int, Dictionary<int, float>> lowPowerNetworksTracker = new Dictionary<int, Dictionary<int, float>>();

	/// <summary>
	/// -1 means no quest is highlighted.
	/// </summary>
	private int _highlightedQuest = -1;

	private int _highlightPulseIteration = -1;

	private float _skyhookDistanceTravelled;

	private float _waterWheelGeneratedPower;

	private bool _didCraftCurrentTarget;

	private float _highlightPulseStartTime;

	private Component _highlightedElement;

	private Canvas _highlightedElementCanvas;

	private ScrollRect _highlightedElementScrollRect;

	/// <summary>
	/// One animated property set for the highlight overlay, lerped from From to To along Curve over
	/// each pulse. Fade and image slice use only the x component, size applies the vector as
	/// symmetric offsets, and unset targets are skipped.
	/// </summary>
	[Serializable]
	private struct AnimationSetting
	{
		[Tooltip("NOT shown in game - just to make the Unity inspector easier to use")]
		public string Name;

		[Tooltip("The Transform's Scale will animate")]
		public RectTransform TargetScale;

		[Tooltip("The Transform's Size - size between its anchors - will animate")]
		public RectTransform TargetSize;

		[Tooltip("The Transform's Anchored Position will animate")]
		public RectTransform TargetPosition;

		[Tooltip("The Unity Image's Pixels Per Unit size will animate. Only uses the X field.")]
		public Image TargetImageSliceSize;

		[Tooltip("The Canvas Group's alpha will animate. Only uses the X field.\nDoesn't touch interactable properties.")]
		public CanvasGroup TargetFade;

		public AnimationCurve Curve;

		public Vector3 From;

		public Vector3 To;
	}
}
