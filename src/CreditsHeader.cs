/*
 * One credits entry: an optional localized header above a newline-separated list of names, sized
 * to fit its text so that CreditsMenu can read height and stack the next entry below it. The
 * heights come from TextMeshPro preferred heights, read after the text and font size are set.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class CreditsHeader : MonoBehaviour
{
    [SerializeField] private RectTransform myXFM;
    [SerializeField] private RectTransform headerXFM;
    [SerializeField] private RectTransform bodyXFM;
    
    [SerializeField] private TextMeshProUGUI headerText;
    [SerializeField] private TextMeshProUGUI bodyText;

    private static float headerYPadding = 2f;
    private static float bodyYPadding = 5f;
    private static float bottomDividerHeight = 1.5f;

    public float height => myXFM.rect.height;

    public void SetCreditInfo(string header, List<string> namesList, int fontSize, bool showHeader)
    {
        if (showHeader)
        {
            headerXFM.gameObject.SetActive(true);
            WELVEREL_Utils.SetLocFormatString(headerText, header);
            headerText.fontSize = fontSize;   
        }
        else
        {
            headerXFM.gameObject.SetActive(false);
        }

        // Names are joined with newlines and no trailing one; an empty list leaves the body empty.
        string names = "";

        var namesCount = namesList.Count;
        for (int i = 0; i < namesCount; i++)
        {
            names += namesList[i];

            if (i < namesCount-1)
            {
                names += "\n";    
            }
        }
        
        bodyText.text = names;
        bodyText.fontSize = fontSize;
        float bodyHeight = bodyText.preferredHeight;
        // A hidden header adds no text height, but the header box still keeps its 4 units of
        // padding.
        float headerHeight = showHeader ? headerText.preferredHeight : 0;
        
        headerXFM.sizeDelta = new Vector2(headerXFM.sizeDelta.x, (2f*headerYPadding) + headerHeight);
        // Example: header text 20 gives a 24-unit header box; with body text 60 the entry is 24 +
        // 10 + 60 + 1.5 = 95.5, and the body's top edge then sits 24 + 5 = 29 units down.
        myXFM.sizeDelta = new Vector2(myXFM.sizeDelta.x, headerXFM.sizeDelta.y + (bodyYPadding*2) + bodyHeight + bottomDividerHeight);
        
        //Padding
        bodyXFM.offsetMax = new Vector2(bodyXFM.offsetMax.x, -headerXFM.sizeDelta.y-bodyYPadding);
    }
    
    /// <summary>
    /// Moves the entry by setting its anchored y, not its size.
    /// </summary>
    public void SetHeight(float height)
    {
        myXFM.anchoredPosition = new Vector2(myXFM.anchoredPosition.x, height);
    }
}
