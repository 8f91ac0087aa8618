/*
 * Draws one numbered toolbar badge. Set shows the 1-based number and colours the text, connector
 * and navigation image by selected state. It fades in the active background when the badge is
 * selected. It also slides the background and connector between their min and max positions
 * according to the index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ToolbarIndexUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI toolbarIndex;
    [SerializeField] private Color textSelectedColor;
    [SerializeField] private Color textUnselectedColor;

    [Space(10), SerializeField] private Image navigationImage;
    [SerializeField] private Image connectionImage;
    [SerializeField] private Color connectionSelectedColor;
    [SerializeField] private Color connectionUnselectedColor;

    [Space(10), SerializeField] private CanvasGroup toolbarIndexBGActiveGroup;

    [Space(10), SerializeField] private RectTransform toolbarIndexBG;
    [SerializeField] private RectTransform toolbarNavigatorConnection;
    [Space(10), SerializeField] private Vector2 minConnectionPosition;
    [SerializeField] private Vector2 maxConnectionPosition;
    [SerializeField] private Vector2 minBGPosition;
    [SerializeField] private Vector2 maxBGPosition;

    public void Set(int index, bool selected)
    {
        // The stored index is 0-based, and the label shows it 1-based.
        WELVEREL_Utils.SetLocFormatString(toolbarIndex, "{0}", index + 1);
        toolbarIndex.color = selected ? textSelectedColor : textUnselectedColor;
        connectionImage.color = selected ? connectionSelectedColor : connectionUnselectedColor;
        navigationImage.color = selected ? connectionSelectedColor : connectionUnselectedColor;
        // The active background group is either fully shown or fully hidden, with no partial fade.
        toolbarIndexBGActiveGroup.alpha = selected ? 1 : 0;
        // The position is index/10 of the way from min to max: index 0 sits at min and index 5
        // halfway. Vector2.Lerp clamps t to [0,1], so index 10 and above all sit at max.
        toolbarIndexBG.anchoredPosition = Vector2.Lerp(minBGPosition, maxBGPosition, index / 10f);
        toolbarNavigatorConnection.anchoredPosition = Vector2.Lerp(minConnectionPosition, maxConnectionPosition, index / 10f);
    }
}
