/*
 * Renders one category tab button in the settings menu. UpdateVisualState picks colours, a
 * vertical offset and a selection marker: selected takes precedence, then highlighted (mouse
 * hover, ignored in controller mode), then normal. Clicking plays a sound if the tab is not
 * already selected and always forwards the tab to the menu's SelectTab. The tab's own selected
 * flag changes only through SetIsSelected.
 */
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameSettingsUITab : MonoBehaviour
{
	public enum EState
	{
		Normal,
		Highlighted,
		Selected
	}

	[SerializeField]
	private MouseInteraction m_mouseInteraction;

	[SerializeField]
	private TextMeshProUGUI m_label;

	[SerializeField]
	private float m_selectedOffset = 10f;

	[SerializeField]
	private Image m_backgroundImage;

	[SerializeField]
	private RectTransform m_content;

	[SerializeField]
	private GameObject m_showWhenSelected;

	[Header("UI Colours")]
	[SerializeField]
	private Color m_normalBackgroundColour = Color.white;

	[SerializeField]
	private Color m_normalTextColour = Color.black;

	[SerializeField]
	private Color m_highlightedBackgroundColour = Color.grey;

	[SerializeField]
	private Color m_highlightedTextColour = Color.black;

	[SerializeField]
	private Color m_selectedBackgroundColour = Color.black;

	[SerializeField]
	private Color m_selectedTextColour = Color.white;

	private NewGameUI _newGameUI;

	public bool IsSelected { get; private set; }

	public bool IsHighlighted { get; private set; }

	public void Init(NewGameUI newGameUI, string categoryDisplayName)
	{
		_newGameUI = newGameUI;
		WELVEREL_Utils.SetLocFormatString(m_label, categoryDisplayName);
		// Hover enter, hover exit and click are hooked up here, and the remaining mouse callbacks
		// are left null.
		m_mouseInteraction.SetCallbacks(OnPlayerMouseEnter, OnPlayerMouseExit, OnPlayerMouseClick, null, null, null);
		UpdateVisualState();
		if (Application.isEditor)
		{
			base.gameObject.name = "Settings Tab: " + categoryDisplayName;
		}
	}

	public void SetIsSelected(bool isSelected)
	{
		IsSelected = isSelected;
		UpdateVisualState();
	}

	public void UpdateVisualState()
	{
		// The content sits at y 0 unless the tab is selected, in which case it is raised by
		// m_selectedOffset.
		float y = 0f;
		if (IsSelected)
		{
			m_backgroundImage.color = m_selectedBackgroundColour;
			m_label.color = m_selectedTextColour;
			y = m_selectedOffset;
			m_showWhenSelected.SetActive(value: true);
		}
		else if (IsHighlighted && !FlowManager.instance.useController)
		{
			m_backgroundImage.color = m_highlightedBackgroundColour;
			m_label.color = m_highlightedTextColour;
			m_showWhenSelected.SetActive(value: false);
		}
		else
		{
			m_backgroundImage.color = m_normalBackgroundColour;
			m_label.color = m_normalTextColour;
			m_showWhenSelected.SetActive(value: false);
		}
		// Only y is changed, and the content's x position is preserved.
		m_content.anchoredPosition = new Vector2(m_content.anchoredPosition.x, y);
	}

	private void OnPlayerMouseEnter()
	{
		// The hover tick plays only when entering a tab that is not selected, but the highlight
		// flag is set either way.
		if (!IsSelected)
		{
			RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_NavigateTickSlow.eventReference, default(Vector3));
		}
		IsHighlighted = true;
		UpdateVisualState();
	}

	private void OnPlayerMouseExit()
	{
		IsHighlighted = false;
		UpdateVisualState();
	}

	private void OnPlayerMouseClick()
	{
		// The click sound plays only for an unselected tab, but SelectTab is called even when the
		// tab is already selected.
		if (!IsSelected)
		{
			RuntimeManager.PlayOneShot(AudioDefines.instance.mainMenu_ClickOption.eventReference, default(Vector3));
		}
		_newGameUI.SelectTab(this);
	}
}
