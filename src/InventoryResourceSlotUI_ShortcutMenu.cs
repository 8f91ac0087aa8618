using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Shortcut-menu slot that adds a highlight mask and a toolbar-index badge. The inherited
/// four-argument Set ignores xedOut and forwards to the overload with toolbarIndex -1, which hides
/// the badge.
/// </summary>
public class InventoryResourceSlotUI_ShortcutMenu : InventoryResourceSlotUI {
    [SerializeField] private CanvasGroup highlightedMask;
    [SerializeField] private List<CanvasGroup> toolbarIndexMasks;
    [SerializeField] private List<TextMeshProUGUI> toolbarIndexTexts;

    public override void SetSelected(bool selected, bool highlight= false) {
        base.SetSelected(selected, highlight);
        highlightedMask.alpha = highlight ? 1 : 0f;
    }
    public override void Set(ResourceInfo info, int quantity, bool grayedOut = false, bool xedOut=false) {
        Set(info, quantity, grayedOut, -1);
    }
    /// <summary>
    /// Base Set is always called with xedOut false. A badge index of 0 shows "1".
    /// </summary>
    public void Set(ResourceInfo info, int quantity, bool grayedOut = false, int toolbarIndex = -1) {
        base.Set(info, quantity, grayedOut, false);
        SetAsShortcut(toolbarIndex);
    }
    public void SetAsShortcut(int index = -1) {
        foreach(var indexMask in toolbarIndexMasks) {
            indexMask.alpha = index >= 0 ? 1 : 0;
        }
        foreach(var text in toolbarIndexTexts) {
            text.text = index < 0 ? "" : (index + 1).ToString();
        }
    }
    public override void Clear() {
        base.Clear();
        SetAsShortcut(-1);
    }
}
