/*
 * A credits section title whose box height follows its localized text, positioned vertically by
 * CreditsMenu.
 */
using UnityEngine;
using TMPro;

public class CreditSectionHeader : MonoBehaviour
{
    [SerializeField]
    private RectTransform myXFM=null;

    [SerializeField]
    private TextMeshProUGUI title=null;

    private static float headerYPadding = 2f;

    public float height => myXFM.rect.height;

    public void Set(string sectionName, float fontSize)
    {
        WELVEREL_Utils.SetLocFormatString(title, sectionName);
        title.fontSize = fontSize;
        
        // Box height is the text's preferred height plus 2 units above and below, e.g. 30 + 4 =
        // 34; height reads this back through rect.
        myXFM.sizeDelta = new Vector2(myXFM.sizeDelta.x, title.preferredHeight+(2f*headerYPadding));
    }

    /// <summary>
    /// Sets the anchored y position, not the size; CreditsMenu passes a running negative offset.
    /// </summary>
    public void SetHeight(float height)
    {
        myXFM.anchoredPosition = new Vector2(myXFM.anchoredPosition.x, height);
    }
}
