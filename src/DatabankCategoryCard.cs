/*
 * One clickable row in the narrative databank's category list: it reports mouse events to
 * UIManager's narrative database and redraws from that database's selected and hovered state. Set
 * binds the card to a category, styling top categories with a percentage and the parent color and
 * child ones with blank text and the child color, and registers hover, exit, click and expand
 * callbacks. Refresh then updates the selected, hover and new markers, and on a hard refresh the
 * expand button label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DatabankCategoryCard : MouseInteraction
{
    [SerializeField]
    private RectTransform xfm=null;

    [SerializeField]
    private Image background=null;

    [Header("Category Info")]
    [SerializeField]
    private TextMeshProUGUI categoryName=null;

    [SerializeField]
    private TextMeshProUGUI catPercentage=null;

    [Header("Selected Category UI")]
    [SerializeField]
    private CanvasGroup selectedCG=null;

    [SerializeField]
    private CanvasGroup hoverCG=null;

    [Space(10)]
    [SerializeField]
    private MouseInteraction expandCollapseButton=null;

    [SerializeField]
    private TextMeshProUGUI expandCollapseButtonText=null;

    [Space(10)]
    [SerializeField]
    private Color parentColor=Color.gray;

    [SerializeField]
    private Color childColor=Color.blue;

    [Space(10)]
    [SerializeField]
    private CanvasGroup newGroup=null;

    private DatabankCategoryData _myCategory=null;
    public DatabankCategoryData myCategory => _myCategory;

    public void Set(DatabankCategoryData categoryInfo)
    {
        _myCategory = categoryInfo;

        WELVEREL_Utils.SetLocFormatStringFromHash(categoryName, categoryInfo.titleHash);

        if (!categoryInfo.topCategory)
        {
            WELVEREL_Utils.SetTextIfChanged(catPercentage, "");
            background.color = childColor;
        }
        else
        {
            WELVEREL_Utils.SetLocFormatString(catPercentage, "{0}%", categoryInfo.percentUnlocked);
            background.color = parentColor;
        }

        // The selection frame starts hidden; Refresh shows it when this category is the selected
        // one.
        WELVEREL_Utils.ToggleAlpha(selectedCG, false);

        SetCallbacks(MouseHover, ExitMouseHover, MouseClick);

        expandCollapseButton.SetCallbacks(null, null, MouseClickExpand);
    }

    public void Refresh(bool hardRefresh, bool showNewFlag)
    {
        DatabankUI narrativeDatabase = UIManager.instance.narrativeDatabase;

        WELVEREL_Utils.ToggleAlpha(selectedCG, narrativeDatabase.selectedCategory == myCategory);

        // When using a controller, the selected card also shows the hover frame.
        WELVEREL_Utils.ToggleAlpha(hoverCG, narrativeDatabase.hoveredCategory == myCategory || 
            (narrativeDatabase.selectedCategory == myCategory && FlowManager.instance.useController));

        WELVEREL_Utils.ToggleAlpha(newGroup, showNewFlag);

        if (hardRefresh)
        {
            // Shows [+] when CategoryCollapseToggled is true for this category and [-] otherwise;
            // only hard refreshes rewrite it.
            WELVEREL_Utils.SetTextIfChanged(expandCollapseButtonText, UIManager.instance.narrativeDatabase.CategoryCollapseToggled(myCategory) ? "[+]" : "[-]");
        }
    }

    /// <summary>
    /// The left inset takes xOffset and the anchored x takes half of it, with yOffset as the
    /// vertical position; xOffset 20 gives anchored x 10.
    /// </summary>
    public void SetOffsets(float xOffset, float yOffset)
    {
        xfm.offsetMin = new Vector2(xOffset, xfm.offsetMin.y);
        xfm.anchoredPosition = new Vector2(xOffset / 2f, yOffset);
    }

    private void MouseHover()
    {
        UIManager.instance.narrativeDatabase.SetHoveredCategory(myCategory);
    }

    private void ExitMouseHover()
    {
        // Passing null clears the database's hovered category.
        UIManager.instance.narrativeDatabase.SetHoveredCategory(null);
    }

    private void MouseClick()
    {
        UIManager.instance.narrativeDatabase.SetCategory(myCategory);
    }

    private void MouseClickExpand()
    {
        UIManager.instance.narrativeDatabase.ToggleCollapse(myCategory);
    }
}
