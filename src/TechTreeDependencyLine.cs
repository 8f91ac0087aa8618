using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Takes two tech tree nodes and automatically calculates connecting lines between them
/// </summary>
public class TechTreeDependencyLine : MonoBehaviour
{
    public CanvasGroup myCanvas;
    [Space(10)]
    public Image lineSegmentPrefab;
    public RectTransform lineParent;
    [Space(10)]
    [SerializeField] private float lineWidth = 4f;
    [SerializeField] private float bottomRise = 150f;

    [Space(10)] 
    [SerializeField] private CanvasGroup leftArrowCG;
    [SerializeField] private Image leftArrowImg;
    [SerializeField] private CanvasGroup rightArrowCG;
    [SerializeField] private Image rightArrowImg;
    [SerializeField] private CanvasGroup upArrowCG;
    [SerializeField] private Image upArrowImg;
    [SerializeField] private CanvasGroup downArrowCG;
    [SerializeField] private Image downArrowImg;
    
    private TechTreeNode _targetTech;
    private TechTreeNode _requiredTech;

    private List<Image> _lineSegments = new List<Image>();
    private bool _isFaded;

    /// <summary>
    /// Target is the node that needs the required node; lines run from the required node to the
    /// target.
    /// </summary>
    public void InitDependencyLine(TechTreeNode targetTech, TechTreeNode requiredTech)
    {
        _targetTech = targetTech;
        _requiredTech = requiredTech;
        InitLineSegments();
    }

    /// <summary>
    /// Builds the connector from straight pieces: a centred vertical or horizontal line for aligned
    /// nodes, or rise, horizontal run and up line when offset on both axes.
    /// </summary>
    private void InitLineSegments()
    {
        //first assume the required tech is always at the left of the target tech

        float nodeWidth = _requiredTech.xfm.rect.width;
        float nodeHeight = _requiredTech.xfm.rect.height;
        Vector2 srcPos = _requiredTech.xfm.anchoredPosition;
        Vector2 dstPos = _targetTech.xfm.anchoredPosition;

        var midVector = Vector2.Lerp(srcPos, dstPos, 0.5f);

        var dy = dstPos.y - srcPos.y;
        var dx = dstPos.x - srcPos.x;

        // Shortens lines near the target to leave room for the arrowhead.
        var segmentLengthBuffer = 15;

        // Approximately treats tiny offsets as aligned, so a sign of 0 moves nothing.
        var xSign = Mathf.Approximately(dx, 0) ? 0 : Mathf.Sign(dx);
        var ySign = Mathf.Approximately(dy, 0) ? 0 : Mathf.Sign(dy);

        lineParent.anchoredPosition = Vector2.zero;

        // Arrow images are included so highlight colouring reaches them as well as the created
        // segments.
        _lineSegments.Clear();
        _lineSegments.Add(downArrowImg);
        _lineSegments.Add(upArrowImg);
        _lineSegments.Add(leftArrowImg);
        _lineSegments.Add(rightArrowImg);
        
        //add the line for Y-axis
        if (dy != 0)
        {
            //prepare the size of the vertical line
            dy -= nodeHeight * Mathf.Sign(dy);

            // Keeps the length at least one line width when nodes overlap or touch.
            float yLineLength = Mathf.Max(lineWidth, Mathf.Abs(dy));

            // Exact comparison, unlike the Approximately signs, so a tiny x offset still takes the
            // bent path.
            if (dx == 0)
            {
                //just add a simple vertical line
                var simpleYLine = Instantiate(lineSegmentPrefab, lineParent);
                simpleYLine.rectTransform.sizeDelta = new Vector2(lineWidth, yLineLength - segmentLengthBuffer);
                simpleYLine.rectTransform.anchoredPosition = midVector - new Vector2(0, segmentLengthBuffer * 0.5f * ySign);
                _lineSegments.Add(simpleYLine);
            }
            else
            {
                //the dependency is off to the side, so the line rises from the bottom first
                var riseLine = Instantiate(lineSegmentPrefab, lineParent);
                riseLine.rectTransform.sizeDelta = new Vector2(lineWidth, bottomRise);
                // Starts at the required node's edge facing the target and reaches bottomRise beyond it.
                riseLine.rectTransform.anchoredPosition = new Vector2(srcPos.x, srcPos.y + (nodeHeight * 0.5f + bottomRise * 0.5f) * ySign);
                _lineSegments.Add(riseLine);

                //okay so we know this vertical line will be weird (doesn't go from one node to another), we have to push the second part up
                var upLine = Instantiate(lineSegmentPrefab, lineParent);
                // Subtracts the rise already drawn; if the gap is under bottomRise plus the buffer
                // the height goes negative.
                upLine.rectTransform.sizeDelta = new Vector2(lineWidth, yLineLength - bottomRise - segmentLengthBuffer);
                upLine.rectTransform.anchoredPosition = new Vector2(dstPos.x, Mathf.Lerp(srcPos.y + bottomRise * ySign, dstPos.y, 0.5f) - segmentLengthBuffer * 0.5f * ySign);
                _lineSegments.Add(upLine);
            }

            // Puts the arrow just short of the target's near edge, on the side the line arrives
            // from.
            var arrowMidPoint = new Vector2(dstPos.x, dstPos.y - (nodeHeight * 0.5f + segmentLengthBuffer * 0.5f) * ySign);

            //add an arrow to the top/bottom of the vertical line for tech that go UP or DOWN
            if (dy > 0) //if the dependency is ABOVE us
            {
                upArrowImg.rectTransform.anchoredPosition = arrowMidPoint;
                upArrowCG.alpha = 1;
                downArrowCG.alpha = 0;

            }
            else
            {
                downArrowImg.rectTransform.anchoredPosition = arrowMidPoint;
                upArrowCG.alpha = 0;
                downArrowCG.alpha = 1;

            }
        }
        else
        {
            //no Y line no arrows needed
            upArrowCG.alpha = 0;
            downArrowCG.alpha = 0;
        }

        //then add the line for X-axis if we need to
        if (dx != 0)
        {
            //prepare the size of the horizontal line
            dx -= nodeWidth * Mathf.Sign(dx);

            var newXLine = Instantiate(lineSegmentPrefab, lineParent);

            //calculate the width considering whether we go straight across or have a weird bend to get to the right height first
            if (dy == 0)
            {
                newXLine.rectTransform.sizeDelta = new Vector2(Mathf.Abs(dx) - segmentLengthBuffer, lineWidth);
                newXLine.rectTransform.anchoredPosition = midVector - new Vector2(segmentLengthBuffer * 0.5f * xSign, 0);
            }
            else
            {
                //coming from the bottom! there's a buffer added to X line too for dependencies that come from the bottom
                newXLine.rectTransform.sizeDelta = new Vector2(Mathf.Abs(dx) + nodeWidth + lineWidth, lineWidth);
                // Sits at the end of the rise so the bend joins cleanly.
                newXLine.rectTransform.anchoredPosition = new Vector2(midVector.x, srcPos.y + (nodeHeight * 0.5f + bottomRise) * ySign);
            }

            _lineSegments.Add(newXLine);

            //if we go straight across, show the arrow on the right/left for techs that go LEFT or RIGHT
            if (dy == 0)
            {
                var arrowMidPoint = new Vector2(dstPos.x - (nodeWidth * 0.5f + segmentLengthBuffer * 0.5f) * xSign, dstPos.y);

                if (dx > 0) // if dependency is toward the right
                {
                    rightArrowImg.rectTransform.anchoredPosition = arrowMidPoint;
                    rightArrowCG.alpha = 1;
                    leftArrowCG.alpha = 0;

                }
                else
                {
                    leftArrowImg.rectTransform.anchoredPosition = arrowMidPoint;
                    rightArrowCG.alpha = 0;
                    leftArrowCG.alpha = 1;

                }
            }
            else
            {
                //no left/right arrowPieces are needed
                leftArrowCG.alpha = 0;
                rightArrowCG.alpha = 0;
            }
        }
        else
        {
            //no X line no left/right arrows needed
            rightArrowCG.alpha = 0;
            leftArrowCG.alpha = 0;
        }

        // Lines start unhighlighted until RefreshState gets a selection.
        ShowHighlightState(false);
    }

    private void ShowHighlightState(bool isHighlighted)
    {
        // Reads colours from the menu singleton, so UIManager and techTreeMenu must exist before
        // lines are coloured.
        var color = isHighlighted ? UIManager.instance.techTreeMenu.DependencyColorHighlight : UIManager.instance.techTreeMenu.DependencyColorDefault;

        foreach (var line in _lineSegments)
        {
            line.color = color;
        }

        if (isHighlighted) //ensures the highlighted color takes priority over other colors/shapes
        {
            // Later siblings draw on top, so a highlighted line is drawn over overlapping default
            // lines.
            this.gameObject.transform.SetAsLastSibling();
        }
    }

    /// <summary>
    /// A line is shown only when both ends are visible, and highlighted when either end is the
    /// selected unlock.
    /// </summary>
    public void RefreshState(Unlock selectedUnlock)
    {
        //show the state depending on if the user is looking at the connected units
        var hidden = _targetTech.isHidden || _requiredTech.isHidden;

        // Hidden lines keep their last colour; only visible ones are recoloured.
        if (!hidden)
        {
            var shouldBeHighlighted = _targetTech.myUnlock == selectedUnlock || _requiredTech.myUnlock == selectedUnlock;
            ShowHighlightState(shouldBeHighlighted);
        }

        if (myCanvas != null)
            WELVEREL_Utils.ToggleAlpha(myCanvas, !hidden);
    }
}
