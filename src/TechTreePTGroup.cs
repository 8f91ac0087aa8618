/*
 * Shows a production terminal group's translated name and background colour in the tech tree.
 * Every frame it keeps the name label near the top of the visible part of the parent ScrollRect.
 * Setup must run before LateUpdate, since it finds the ScrollRect that the label placement reads.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[DefaultExecutionOrder(1)]
public class TechTreePTGroup : MonoBehaviour
{
	public void Setup(ProdTerminalConfig config)
	{
		this.productionTerminalGroupName.text = LocsUtility.TranslateString(config.displayName, null);
		this.background.color = config.TechTreeSectionBackground;
		this._scrollRect = base.GetComponentInParent<ScrollRect>();
		this.ScrollLabelToTopOfScrollRect();
	}

	private void LateUpdate()
	{
		this.ScrollLabelToTopOfScrollRect();
	}

	private void ScrollLabelToTopOfScrollRect()
	{
		RectTransform rectTransform = (RectTransform)base.transform;
		float height = this._scrollRect.viewport.rect.height;
		float y = this._scrollRect.content.anchoredPosition.y;
		float b = rectTransform.sizeDelta.y + rectTransform.anchoredPosition.y - height + y + 10f;
		Vector2 anchoredPosition = this.productionTerminalGroupName.rectTransform.anchoredPosition;
		// The label follows the scroll offset but stays at least 10 units below the group's top
		// and ends at least 20 units above the group's bottom.
		b = Mathf.Min(-b, -10f);
		b = Mathf.Max(b, -(rectTransform.sizeDelta.y - this.productionTerminalGroupName.renderedHeight) + 20f);
		anchoredPosition.y = b;
		this.productionTerminalGroupName.rectTransform.anchoredPosition = anchoredPosition;
	}

	[SerializeField]
	private TextMeshProUGUI productionTerminalGroupName;

	[SerializeField]
	private Image background;

	private ScrollRect _scrollRect;
}
