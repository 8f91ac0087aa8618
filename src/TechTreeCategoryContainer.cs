using System.Collections.Generic;
using UnityEngine;

public class TechTreeCategoryContainer : MonoBehaviour
{
    public CanvasGroup myCanvas;

    public RectTransform myXfm;
    public RectTransform nodesXfm;
    public RectTransform linesXfm;

    public TechTreeDependencyLine dependencyLinePrefab;

    private TechTreeGrid _myGrid;
    private int _index = -1;

    private List<TechTreeDependencyLine> allDepLines = new List<TechTreeDependencyLine>(); //references to the specific lines that go with this category

    /// <summary>
    /// Valid only after Init sets the index; at -1 the lookup would go out of range.
    /// </summary>
    public List<int> categoryMapping => TechTreeState.instance.categoryMapping[_index];

    public void Init(Unlock.TechCategory category, TechTreeGrid grid)
    {
        _myGrid = grid;

        // The category's enum value doubles as its index into categoryMapping and as its
        // horizontal slot.
        _index = (int) category;

        // Each container sits one spacing further right, e.g. index 3 with spacing 2000 starts at
        // x 6000.
        myXfm.anchoredPosition = new Vector2(_index * (grid.categorySpacing), 0);
        myXfm.sizeDelta = new Vector2(grid.categoryWidth, myXfm.sizeDelta.y);

        SetFocused(false);
    }

    /// <summary>
    /// Moves the shown category to the origin so the grid does not need to scroll to its slot.
    /// </summary>
    public void SetActive()
    {
        myXfm.anchoredPosition = Vector2.zero;
        WELVEREL_Utils.ToggleAlpha(myCanvas, true);
        WELVEREL_Utils.ToggleRaycasts(myCanvas, true);
    }

    public void Hide()
    {
        WELVEREL_Utils.ToggleAlpha(myCanvas, false);
        WELVEREL_Utils.ToggleRaycasts(myCanvas, false);
    }

    /// <summary>
    /// Creates one line for each dependency whose required node is in this same category; calling
    /// it twice is refused so lines are not duplicated.
    /// </summary>
    public void InitDependencyLines(in TechTreeNode[] allNodes, in List<int> categoryMapping)
    {
        if (dependencyLinePrefab == null || linesXfm == null)
        {
            Debug.LogError($"Can't init dependency lines with prefab '{dependencyLinePrefab}' and linesXfm '{linesXfm}' for {this.name}");
            return;
        }

        if (allDepLines.Count > 0)
        {
            Debug.LogError($"Double-initializing dependency lines for " + this.name);
            return;
        }

        //init visuals for making sure that we have a line for each dependency in each node in this category
        //the dependency line is flexible so we can find its source and target from each node
        for (int i = 0; i < categoryMapping.Count; i++)
        {
            // categoryMapping holds indices into allNodes and unlockStates, which must share the
            // same ordering.
            int nodeIndex = categoryMapping[i];
            TechTreeNode thisNode = allNodes[nodeIndex];
            TechTreeState.UnlockState thisNodeState = TechTreeState.instance.unlockStates[nodeIndex];

            for (int j = 0; j < thisNodeState.dependencies.Length; j++)
            {
                int requiredTechIndex = thisNodeState.dependencies[j];

                //protect from weird dependency indexes like -1
                //also check we're within the total number of techs in this category
                if (requiredTechIndex >= 0 && categoryMapping.Contains(requiredTechIndex))
                {
                    //add a link between these nodes to visually show they're connected
                    TechTreeDependencyLine thisLine = Instantiate(dependencyLinePrefab, linesXfm);
                    thisLine.InitDependencyLine(thisNode, allNodes[requiredTechIndex]);
                    allDepLines.Add(thisLine);
                }
                else
                    Debug.LogError($"Can't find dependency {requiredTechIndex} for {thisNodeState.unlockRef} ({nodeIndex}) in category {this.name}");
            }
        }
    }

    /// <summary>
    /// Only raycasts change; alpha is left to SetActive and Hide.
    /// </summary>
    public void SetFocused(bool shouldBeFocused)
    {
        WELVEREL_Utils.ToggleRaycasts(myCanvas, shouldBeFocused);
    }

    //the scroll component has changed and we should update the dependency lines to be highlighted if they're on the current tech
    public void RefreshState(Unlock selectedUnlock)
    {
        for (int i = 0; i < allDepLines.Count; i++)
        {
            allDepLines[i].RefreshState(selectedUnlock);
        }
    }
}
