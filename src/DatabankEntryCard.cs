/*
 * Card that shows one databank entry in the entry list. Set fills in the title, link and
 * description text, shows the new icon while the entry is unread, and registers hover callbacks
 * that pass the entry to UIManager's narrativeDatabase. Select turns the highlight on or off. On
 * selection it also marks the entry read and asks narrativeDatabase to drop the new flag for the
 * entry's category. While narrativeDatabase is open, Update resizes the card every frame to fit
 * its description.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DatabankEntryCard : MouseInteraction
{
    public RectTransform rect;
    [Space(10)]
    [SerializeField] float bottomPadding = 10;
    [Space(10)]
    [SerializeField] Image backdrop;
    [SerializeField] CanvasGroup newIconCG;
    [SerializeField] CanvasGroup selectedCG;

    [Space(10)]
    [SerializeField] TextMeshProUGUI entryTitleText;
    [SerializeField] TextMeshProUGUI entryURL;
    [SerializeField] TextMeshProUGUI entryDescText;
    [SerializeField] RectTransform entryDescTextXfm;
    /// <summary>
    /// Set overwrites this, so a card that is used again shows only the entry it was last given.
    /// </summary>
    DatabankEntryData _targetEntry;
    public DatabankEntryData targetEntry { get { return _targetEntry; } }
    bool selected;

    public void Set(DatabankEntryData entry)
    {
        _targetEntry = entry;
        WELVEREL_Utils.SetLocFormatStringFromHash(entryTitleText, entry.titleHash);
        WELVEREL_Utils.SetTextIfChanged(entryURL, entry.link);
        WELVEREL_Utils.SetLocFormatStringFromHash(entryDescText, entry.longDescriptionHash);
        WELVEREL_Utils.ToggleAlpha(newIconCG, !GameState.instance.EntryRead(entry));
        SetCallbacks(MouseHover, ExitMouseHover);
        RefreshHeight();
    }
    public void Select(bool selected)
    {
        this.selected = selected;
        WELVEREL_Utils.ToggleAlpha(selectedCG, selected);
        if (selected)
        {
            GameState.instance.SetEntryRead(targetEntry);
            WELVEREL_Utils.ToggleAlpha(newIconCG, false);
            UIManager.instance.narrativeDatabase.TryRemoveNewFlag(targetEntry.category);
        }
    }
    void Update()
    {
        if (Player.instance == null || !UIManager.instance.narrativeDatabase.isOpen) return;
        RefreshHeight();
    }
    private void RefreshHeight()
    {
        float newY = entryDescText.preferredHeight;
        entryDescTextXfm.sizeDelta = new Vector2(entryDescTextXfm.sizeDelta.x, newY);
        // Card height is the description height, plus the description's distance from the top
        // (taken as an absolute value so its sign doesn't matter), plus padding. For example, a
        // 120 description at y -40 with padding 10 gives 170.
        float totalY = entryDescTextXfm.sizeDelta.y + Mathf.Abs(entryDescTextXfm.anchoredPosition.y) + bottomPadding;
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, totalY);
    }
    private void MouseHover()
    {
        UIManager.instance.narrativeDatabase.SetEntry(targetEntry);
    }
    private void ExitMouseHover()
    {
        UIManager.instance.narrativeDatabase.SetEntry(null);
    }
}
