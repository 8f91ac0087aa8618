/*
 * Mirrors the player's crafting queue in a fixed pool of pre-placed icons, and the pool's size is
 * the most it can show. Every frame, UpdateQueueGrid fills icons in queue order and hides the
 * rest, and UpdateMoreInQueueText reports the overflow. The grid's canvas group goes transparent
 * while the pause menu is open or no player exists.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CraftingQueueGrid : MonoBehaviour
{
    [SerializeField] private GridLayoutGroup      grid;
    [SerializeField] private CanvasGroup          canvasGroup;
    [SerializeField] private CraftingQueueIcon    craftingIconPrefab;
    [SerializeField] private TextMeshProUGUI      moreInQueueText;

    [SerializeField] private Vector2 iconSize = new Vector2(75, 75);

    [Space(10)]
    [SerializeField] private List<CraftingQueueIcon> craftingIcons = new List<CraftingQueueIcon>();

    private CraftingQueue playerCraftingQueue;
    private int maxShownInQueue { get { return craftingIcons.Count; } }

    void Start()
    {
        if (grid != null) {
            grid.cellSize = iconSize;

            foreach (CraftingQueueIcon icon in craftingIcons) {
                icon.gameObject.SetActive(false);
            }
        } else {
            Debug.LogError("No GridLayoutGroup assigned for crafting queue UI.");
        }

        // Player.instance must already exist when Start runs, since it is read here without a
        // check.
        playerCraftingQueue = Player.instance.crafting.craftingQueue;
    }



    void Update()
    {
        UpdateQueueGrid();
        UpdateMoreInQueueText();
        
        if (Player.instance != null) {
            canvasGroup.alpha = UIManager.instance.pauseMenuOpen ? 0.0f : 1.0f;
        } else {
            canvasGroup.alpha = 0.0f;
        }
    }

    void UpdateMoreInQueueText()
    {
        if (Player.instance != null) {
            // With 8 icons and 11 craft steps queued, this shows " +3 more"; 8 or fewer steps
            // clear the text.
            int numInQueue = Player.instance.crafting.craftingQueue.GetNumCraftSteps() - maxShownInQueue;

            if (numInQueue > 0) {
                WELVEREL_Utils.SetLocFormatString(moreInQueueText, " +{0} more", numInQueue);
            } else {
                moreInQueueText.text = "";
            }
        } else {
            moreInQueueText.text = "";
        }
    }

    void UpdateQueueGrid()
    {
        int numIcons             = craftingIcons.Count;
        int numIconsDisplayed    = 0;

        if (Player.instance != null) {
            // Only the first icon drawn gets live progress and a remaining count. Quantity 10 with
            // curCount 3 shows 7, and curTimer 1 against a 4-second recipe duration fills 0.25,
            // capped at 1.
            bool firstItemChecked = true;
            List<QueuedCraftable> playerQueue = Player.instance.crafting.craftingQueue.GetQueue();
            for (int i = 0; i < playerQueue.Count; i++) {
                QueuedCraftable currentCraftable   = playerQueue[i];
                float           currentCraftableTime = Player.instance.crafting.craftingQueue.curTimer;

                // Starting at curIndex skips entries already finished. The pool size bounds every
                // entry, so later queue items add nothing once all icons are used.
                for (int j = currentCraftable.curIndex; j < currentCraftable.toCraft.Count && numIconsDisplayed < numIcons; j++) {
                    QueuedCraftable.ResCount resCount = currentCraftable.toCraft[j];
                    CraftingQueueIcon displayIcon    = craftingIcons[numIconsDisplayed++];
                    ResourceInfo      displayInfo    = SaveState.GetResInfoFromId(resCount.resType);

                    PlayerCrafting.GetHandcraftingRecipe(displayInfo, out SchematicsRecipeData recipe);
                    if (firstItemChecked) {
                        displayIcon.UpdateIcon(displayInfo.sprite, resCount.quantity - currentCraftable.curCount, Mathf.Min(1.0f, currentCraftableTime / recipe.duration));
                        firstItemChecked = false;
                    } else {
                        displayIcon.UpdateIcon(displayInfo.sprite, resCount.quantity, 0f);
                    }

                    WELVEREL_Utils.ToggleActive(displayIcon.gameObject, true);
                }
            }
        }

        // Icons past the last one filled are hidden, which covers a shorter queue or no player.
        for (int i = numIconsDisplayed; i < craftingIcons.Count; i++) {
            WELVEREL_Utils.ToggleActive(craftingIcons[i].gameObject, false);
        }
    }
}
