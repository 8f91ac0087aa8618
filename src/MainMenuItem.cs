/*
 * Drives the visual state of one main-menu entry. Init stores the grayOut flag, wires the mouse
 * callbacks and then deselects the entry. Select then picks text colour and which of two selection
 * overlays is visible, from both the selected state and the grayOut flag.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class MainMenuItem : MouseInteraction{

	[SerializeField] private CanvasGroup selectionGroup;
	[SerializeField] private CanvasGroup grayedOutSelectionGroup;
	[SerializeField] private TextMeshProUGUI itemText;
	private bool _selected = false;
	public bool grayOut = false;

	public bool selected{ get { return _selected; } }
	[SerializeField] private Color selectedColor = Color.white;
	[SerializeField] private Color unselectedColor = Color.yellow;
	[SerializeField] private Color grayedOutColor = Color.gray;

	public void Init(bool grayOut = false, System.Action mouseEnterCallback = null, System.Action mouseExitCallback = null, System.Action mouseClickCallback = null){
		this.grayOut = grayOut;
		SetCallbacks(mouseEnterCB: mouseEnterCallback, mouseExitCB: mouseExitCallback, mouseLeftClickCB: mouseClickCallback);
        // Forcing the deselected state here sets the text colour and hides both overlays from the
        // start.
        Select(false);
    }

	public void Select(bool selected){
		_selected = selected;
		if(selected){
			itemText.color = grayOut ? grayedOutColor : selectedColor;
			// When an entry is both selected and grayed out, the grayed overlay replaces the
			// normal one, so at most one overlay is visible.
			selectionGroup.alpha = grayOut ? 0f : 1f;
			grayedOutSelectionGroup.alpha = grayOut ? 1f : 0f;
		} else {
			itemText.color = grayOut ? grayedOutColor : unselectedColor;
			// On deselect, both overlays are hidden regardless of grayOut, and only the text
			// colour reflects it.
			selectionGroup.alpha = 0f;
			grayedOutSelectionGroup.alpha = 0f;
		}
	}

    public void UpdateText(string newText){
        itemText.text = newText;
    }
}
