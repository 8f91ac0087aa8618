/*
 * Draws one research tier's header in the tech tree. InitTierUI must run first: it stores the
 * tier, sets the header height, fetches the production-terminal hero background, resets the
 * sprites to the undiscovered look, finds the tier's hero tech through coreTechIndices, and then
 * calls Refresh. Refresh can run again later to match the title, tier number, hero alpha and line
 * and title sprites to the tech tree state. Hovering the hero icon selects that tech in the tech
 * tree menu.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TechTreeTierUI : MonoBehaviour
{
    public RectTransform xfm;
    [SerializeField] TextMeshProUGUI titleText;
    [SerializeField] TextMeshProUGUI tierNumberText;
    [SerializeField] Image titleBG;
    [SerializeField] Sprite discoveredTitleBGSprite;
    [SerializeField] Sprite undiscoveredTitleBGSprite;
    /// <summary>
    /// Alpha given to the hero icon while its tier is not yet unlocked.
    /// </summary>
    [SerializeField] private float heroTechLockedAlpha = 0.5f;
    [Space(10)]
    [SerializeField] Image tierLine;
    [SerializeField] Sprite discoveredTierLine;
    [SerializeField] Sprite undiscoveredTierLine;

    [Space(10)]
    [SerializeField] GameObject selectionHighlight;

    [Space(10)]
    [Header("Tier Hero Tech")]
    [SerializeField] MouseInteraction heroTechMouseInteraction;
    [SerializeField] CanvasGroup heroTechIconCanvasGroup;

    [Space(10)]
    [SerializeField] Image heroTechImage;
    [SerializeField] Image heroTechBGImage;

    /// <summary>
    /// Added to the computed scroll position, so with the default, a hero at local y 300 yields
    /// 275.
    /// </summary>
    [SerializeField] float autoScrollOffset = -25f;
    [Space(10)]
    [SerializeField] Image tierBlockerUI;

    private Unlock heroTech;
    public Unlock TierHeroTech => heroTech;
    public const string LOC_TIER_NUMBER = "T{0}";

    TechTreeState.ResearchTier tier;
    /// <summary>
    /// Tracks the unlocked state seen by the last Refresh, so the sprites are swapped only when
    /// that state changes.
    /// </summary>
    bool wasDiscovered;
    private Sprite unlockedTechHeroBackground;

    public TechTreeState.ResearchTier Tier => tier;

    public void InitTierUI(TechTreeState.ResearchTier newTier, float height, string terminalName = "") {
        tier = newTier;
        xfm.sizeDelta = new Vector2(xfm.sizeDelta.x, height);

        // Fetched once per init and reused by both SetHeroTierTech and Refresh.
        unlockedTechHeroBackground = GameDefines.instance.GetProdTerminalConfigByTier(tier).UnlockedHeroTechBackground;

        tierLine.sprite = undiscoveredTierLine;
        titleBG.sprite = undiscoveredTitleBGSprite;
        wasDiscovered = false;
        SetCursorHighlight(false);

        //Set Hero Technology Image
        heroTech = null; //reset
        // A negative index means the tier has no core tech, so heroTech stays null and the hero
        // widget is turned off.
        var coreTechIndex = TechTreeState.instance.coreTechIndices[this.tier.ToIndex()];
        if (coreTechIndex >= 0) {
            heroTech = TechTreeState.instance.unlockStates[coreTechIndex].unlockRef;
        }
        SetHeroTierTech(heroTech);
        Refresh();
    }
    public float ScrollToPosition {
        get {
            // Gives the hero background's y position in the space of this object's grandparent.
            return base.transform.parent.parent.InverseTransformPoint(heroTechBGImage.transform.position).y + autoScrollOffset;
        }
    }
    public void Refresh() {
        int tierIndex = tier.ToIndex();
        var techTreeState = TechTreeState.instance;
        bool isUnlocked = techTreeState.HasTier(tier);

        // Range-checks the index before reading the core tech's name, and falls back to a fixed
        // label when there is no core tech.
        if (tierIndex >= 0 && techTreeState.coreTechIndices.Count > tierIndex
                           && techTreeState.coreTechIndices[tierIndex] >= 0) {
            titleText.SetLocFormatStringFromHash(techTreeState.unlockStates[techTreeState.coreTechIndices[tierIndex]].unlockRef.displayNameHash);
        }
        else {
            titleText.SetLocFormatString("No Foundation Tech");
        }

        // Shows a 1-based position within the production terminal; when GetTierIndexWithinPT finds
        // no match it returns -1, which displays as "T0".
        tierNumberText.SetLocFormatString(LOC_TIER_NUMBER, GetTierIndexWithinPT() + 1);


        heroTechBGImage.sprite = unlockedTechHeroBackground;
        // Both the background and the alpha are reapplied on every refresh.
        heroTechIconCanvasGroup.alpha = isUnlocked ? 1f : heroTechLockedAlpha;

        // Only a change between locked and unlocked swaps the sprites; wasDiscovered is then
        // updated to the new state.
        if (isUnlocked && !wasDiscovered) {
            tierLine.sprite = discoveredTierLine;
            titleBG.sprite = discoveredTitleBGSprite;
        }
        else if (!isUnlocked && wasDiscovered) {
            tierLine.sprite = undiscoveredTierLine;
            titleBG.sprite = undiscoveredTitleBGSprite;
        }

        wasDiscovered = isUnlocked;
    }

    public void SetCursorHighlight(bool hasCursorHighlight) {
        if (selectionHighlight != null) {
            selectionHighlight.ToggleActive(hasCursorHighlight);
        }
    }



    private void SetHeroTierTech(Unlock heroTech) {
        if (heroTech != null) {
            heroTechImage.sprite = heroTech.sprite;
            // Only the hover callback does anything; the exit and click handlers are empty.
            heroTechMouseInteraction.SetCallbacks(MouseHover, ExitMouseHover, MouseClick, null, null, null);
            heroTechBGImage.sprite = unlockedTechHeroBackground;
            heroTechMouseInteraction.gameObject.SetActive(true);
        }
        else {
            heroTechMouseInteraction.gameObject.SetActive(false);
        }
    }

    void MouseHover() {
        UIManager.instance.techTreeMenu.SelectHeroTech(heroTech);
    }
    void ExitMouseHover() {
    }
    void MouseClick() {
    }

    /// <summary>
    /// Shows or hides the overlay that marks the tier as blocked.
    /// </summary>
    public void SetBlockerAbled(bool abled) {
        tierBlockerUI.gameObject.SetActive(abled);
    }

    /// <summary>
    /// Walks the production terminal configs in order. A tier granted on discovery returns 0;
    /// otherwise its position in the config's tier list is returned, plus one when the discovery
    /// tier is not Tier0. For example, with discovery tier Tier3 and a tier list of [Tier4, Tier5],
    /// Tier5 returns 2 and is shown as "T3".
    /// </summary>
    private int GetTierIndexWithinPT() {
        var configs = GameDefines.instance.prodTerminalConfigs;
        for (int i = 0, ilen = configs.Count; i < ilen; i++) {
            var configTiers = configs[i].tiers;
            if (configs[i].discoveryGrantedTier == tier) {
                return 0;
            }
            for (int j = 0; j < configTiers.Count; j++) {
                if (configTiers[j].unlockedTier == tier) {
                    if (configs[i].discoveryGrantedTier != TechTreeState.ResearchTier.Tier0) {
                        return j + 1;
                    }
                    return j;
                }
            }
        }
        return -1;

    }
}
