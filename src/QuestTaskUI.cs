/*
 * Shows one quest task row: its display text and, for quests that want one, a progress bar that
 * switches to the complete colour at full progress. SetQuest swaps the row's quest, and passing
 * null hides the row. The text is filled one frame later and refilled whenever localization raises
 * its event.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestTaskUI : MonoBehaviour
{
	[SerializeField]
	private RectTransform xfm;
	[SerializeField]
	private TextMeshProUGUI textField;
	[SerializeField]
	private GameObject progressBarGroup;
	[SerializeField]
	private Image progressFill;
	[SerializeField]
	private Color fillColor;
	[SerializeField]
	private Color completeFillColor;

	private QuestData curQuest;
	private bool showProgress;

	public void SetQuest(QuestData quest)
	{
		// Repeated calls with the same quest do nothing, so a caller may set it every frame.
		if (quest != curQuest)
		{
			curQuest = quest;
			// Clear any old text fields
			for (int i = textField.transform.childCount - 1; i >= 1; i--)
			{
				Destroy(textField.transform.GetChild(i).gameObject);
			}
			if (curQuest == null)
			{
				textField.text = "";
				gameObject.SetActive(false);
				return;
			}

			showProgress = curQuest.ShowProgressBar();
			if (showProgress) {
				progressBarGroup.SetActive(true);
			} else {
				progressBarGroup.SetActive(false);
			}

			// The row must be active before StartCoroutine, because Unity does not start
			// coroutines on an inactive object.
			gameObject.SetActive(true);
			StartCoroutine(DelayedSetText());
		}
	}

	private void Start()
	{
		if (curQuest == null)
		{
			progressBarGroup.SetActive(false);
		}
	}

	private void OnEnable()
	{
		I2.Loc.LocalizationManager.OnLocalizeEvent += LocalizeCallback;
	}

	private void OnDisable()
	{
		I2.Loc.LocalizationManager.OnLocalizeEvent -= LocalizeCallback;
	}

	private void LateUpdate()
	{
		if (showProgress && !FlowManager.isTransitioning)
		{
			progressFill.fillAmount = curQuest.EvaluateProgress();
			// This is an exact comparison, so only a fill of exactly 1 gets the complete colour.
			if (progressFill.fillAmount == 1 && progressFill.color != completeFillColor)
			{
				progressFill.color = completeFillColor;
			}
			else if (progressFill.fillAmount < 1 && progressFill.color != fillColor)
			{
				progressFill.color = fillColor;
			}
		}
	}

	private IEnumerator DelayedSetText() {
		yield return null;
		textField.SetTextIfChanged(curQuest.GetDisplayText());
	}

	private void LocalizeCallback() {
		textField.SetTextIfChanged(curQuest.GetDisplayText());
	}
}
