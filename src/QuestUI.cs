/*
 * Keeps the on-screen list of pinned quest tasks. AddQuestShown and FinishQuestShown edit
 * curQuests. Each frame, Update copies that list into the fixed QuestTaskUI slots, hides unused
 * slots, toggles the title and reports how many quests did not fit. Start registers the canvas
 * with UIManager and hides every slot until quests arrive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class QuestUI : MonoBehaviour
{
	[SerializeField]
	private Canvas myCanvas;
	[SerializeField]
	private RectTransform topLevelRect;

	[Header("Task List")]

	[SerializeField]
	private CanvasGroup _canvasGroup;

	[Space(10)]
	[SerializeField]
	private List<QuestTaskUI> tasks = new List<QuestTaskUI>();
	[SerializeField]
	private GameObject taskListTitle;
	[SerializeField]
	private TextMeshProUGUI moreTasksText;

	private PlayerQuestSystem questSystem;

	public CanvasGroup canvasGroup
	{
		get {
			return _canvasGroup;
		}
	}

	private int maxTasksShown
	{
		get
		{
			// The number of visible slots is the number of assigned QuestTaskUI rows.
			return tasks.Count;
		}
	}

	private List<QuestData> curQuests = new List<QuestData>();
	public List<QuestData> CurrentQuests
	{
		get
		{
			return curQuests;
		}
	}

	void Start()
	{
		UIManager.instance.RegisterNonMenuCanvas(myCanvas, topLevelRect);
		UIManager.instance.questUI = this;

		foreach(QuestTaskUI task in tasks)
		{
			task.gameObject.SetActive(false);
		}

		questSystem = PlayerQuestSystem.instance;
		taskListTitle.SetActive(false);
	}

	private void Update()
	{
		int numQuests = curQuests.Count;
		if (numQuests > 0 && !taskListTitle.activeSelf)
		{
			taskListTitle.SetActive(true);
		}
		else if (numQuests < 1 && taskListTitle.activeSelf)
		{
			taskListTitle.SetActive(false);
		}

		// SetQuest ignores repeated calls with the same quest, so reassigning every frame only
		// does work when a slot's quest changes.
		for(int i = 0; i < maxTasksShown; i++)
		{
			if (i < numQuests)
			{
				tasks[i].SetQuest(curQuests[i]);
			}
			else
			{
				tasks[i].SetQuest(null);
			}
		}

		// Quests beyond the slots are counted but not shown; for example, 7 quests with 5 slots
		// give +2 more tasks.
		if (numQuests - maxTasksShown > 0) {
			WELVEREL_Utils.SetLocFormatString(moreTasksText, " +{0} more tasks", numQuests - maxTasksShown);
		} else {
			moreTasksText.text = "";
		}
	}

	public void AddQuestShown(QuestData data)
	{
		// A quest is added only once, only while it is active, and only if it has display text. It
		// is then recorded as both shown and pinned in GameState.
		if (!curQuests.Contains(data) && PlayerQuestSystem.instance.IsQuestActive(data) && !string.IsNullOrEmpty(data.GetDisplayText()))
		{
			Player.instance.audio.gainQuestPip.PlayRandomClip();
			GameState gameState = GameState.instance;
			gameState.shownQuestTasks.Add(data.uniqueId);
			gameState.pinnedQuestTasks.Add(data.uniqueId);
			gameState.RefreshNumNewJournalEntries();
			// Priority quests go to the front and so take the first slot; other quests are
			// appended.
			if (data.questTag.priority)
			{
				curQuests.Insert(0, data);
			}
			else
			{
				curQuests.Add(data);
			}
		}
	}

	public void FinishQuestShown(QuestData data)
	{
		if (curQuests.Contains(data))
		{
			curQuests.Remove(data);
		}
	}
}
