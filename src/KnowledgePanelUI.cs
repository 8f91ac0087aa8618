/*
 * Lays out one knowledge-panel entry as a vertical stack of optional sections under a fixed-height
 * image area. Set writes the title and sprite, resets offsetY, then calls the section setters in a
 * fixed order: the six field rows, the long description, the statistics block and the quote. Each
 * setter either toggles its section off or moves it to offsetY and subtracts its height, so every
 * shown section starts where the previous one ends and hidden ones leave no gap. Shown sections
 * alternate their background alpha through the shared darkBg flag, and the quote, placed last, can
 * stretch to the container's bottom.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class KnowledgePanelUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI knowledgePanelTitle;
    [SerializeField] private Image knowledgePanelImage;

    [SerializeField] private RectTransform containerXfm;

    /// <summary>
    /// Set starts the stack at the negation of imageHeight, so sections begin below the image area;
    /// y values grow more negative downward.
    /// </summary>
    [Space(10)]
    [Header("Section Heights")]
    [SerializeField] private float imageHeight = 185;
    [Space(10)]
    [SerializeField] private RectTransform longDescriptionXfm;
    [SerializeField] private TextMeshProUGUI longDescription;
    [SerializeField] private RectTransform longDescriptionTextXfm;
    [SerializeField] private Image longDescriptionImage;
    [SerializeField] private CanvasGroup longDescriptionSection;

    /// <summary>
    /// A statistic row grows to its field's preferred height only when that exceeds the row's
    /// current height by more than this margin: with a row of 30 and a margin of 5, a preferred
    /// height of 34 keeps 30 and 36 becomes 36.
    /// </summary>
    [SerializeField] private float statisticFieldHeightThreshold = 5;
    [Space(10)]
    [SerializeField] private RectTransform quoteXfm;
    [SerializeField] private TextMeshProUGUI quoteText;
    [SerializeField] private Image quoteImage;
    [SerializeField] private CanvasGroup quoteSection;

    [Header("Fields")]
    [SerializeField] private RectTransform categoryXfm;
    [SerializeField] private CanvasGroup categorySection;
    [SerializeField] private TextMeshProUGUI categoryField;
    [SerializeField] private Image categoryImage;
    [Space(10)]
    [SerializeField] private RectTransform techTreeXfm;
    [SerializeField] private CanvasGroup techTreeSection;
    [SerializeField] private TextMeshProUGUI techTreeField;
    [SerializeField] private Image techTreeImage;
    [Space(10)]
    [SerializeField] private RectTransform fuelXfm;
    [SerializeField] private CanvasGroup fuelSection;
    [SerializeField] private TextMeshProUGUI fuelField;
    [SerializeField] private Image fuelImage;
    [Space(10)]
    [SerializeField] private RectTransform biomeXfm;
    [SerializeField] private CanvasGroup biomeSection;
    [SerializeField] private TextMeshProUGUI biomeField;
    [SerializeField] private Image biomeImage;
    [Space(10)]
    [SerializeField] private RectTransform harvestableXfm;
    [SerializeField] private CanvasGroup harvestableSection;
    [SerializeField] private TextMeshProUGUI harvestableField;
    [SerializeField] private Image harvestableImage;
    [Space(10)]
    [SerializeField] private RectTransform yieldXfm;
    [SerializeField] private CanvasGroup yieldSection;
    [SerializeField] private TextMeshProUGUI yieldField;
    [SerializeField] private Image yieldImage;

    [Header("Statistics")]
    [SerializeField] private RectTransform statisticLabelXfm;
    [SerializeField] private RectTransform statisticLabelSectionXfm;
    [SerializeField] private CanvasGroup statisticLabelSection;
    [SerializeField] private Image statisticSectionImage;
    [Space(10)]
    [SerializeField] private RectTransform statistic1Xfm;
    [SerializeField] private CanvasGroup statistic1Section;
    [SerializeField] private TextMeshProUGUI statistic1Label;
    [SerializeField] private TextMeshProUGUI statistic1Field;
    [Space(10)]
    [SerializeField] private RectTransform statistic2Xfm;
    [SerializeField] private CanvasGroup statistic2Section;
    [SerializeField] private TextMeshProUGUI statistic2Label;
    [SerializeField] private TextMeshProUGUI statistic2Field;
    [Space(10)]
    [SerializeField] private RectTransform statistic3Xfm;
    [SerializeField] private CanvasGroup statistic3Section;
    [SerializeField] private TextMeshProUGUI statistic3Label;
    [SerializeField] private TextMeshProUGUI statistic3Field;
    [Space(10)]
    [SerializeField] private RectTransform statistic4Xfm;
    [SerializeField] private CanvasGroup statistic4Section;
    [SerializeField] private TextMeshProUGUI statistic4Label;
    [SerializeField] private TextMeshProUGUI statistic4Field;
    
    /// <summary>
    /// Top y of the next section in the stack; negative, lowered by each shown section's height and
    /// reset at the start of every Set.
    /// </summary>
    private float offsetY;
    /// <summary>
    /// Flipped once per shown section by SetAlternatingBgColor; Set does not reset it, so the first
    /// section's shade depends on how many sections earlier calls showed.
    /// </summary>
    private bool darkBg = false;

    /// <summary>
    /// Each setter reads and lowers offsetY, so the order of these calls is the order of the stack,
    /// and the quote comes last because its stretch relies on offsetY marking the end of all other
    /// content.
    /// </summary>
    public void Set(KnowledgePanelEntryData data)
    {
        WELVEREL_Utils.SetLocFormatString(knowledgePanelTitle, "> {0}", 
            LocsUtility.TranslateStringFromHash(data.titleHash));
        // A null sprite leaves the previous entry's image in place.
        if (data.sprite != null)
        { 
            knowledgePanelImage.sprite = data.sprite;
        }

        // With the default imageHeight of 185, the first shown section is placed at -185; a
        // 40-high category row then moves the next section to -225.
        offsetY = -imageHeight;
      
        SetCategorySection(data);
        SetTechTreeSection(data);
        SetFuelSection(data);
        SetBiomeSection(data);
        SetHarvestableSection(data);
        SetYieldSection(data);
        
        SetLongDescription(data);
        SetStatistics(data);
        SetQuoteText(data);
    }
    
    /// <summary>
    /// The quote's height comes from its text's preferred height, read after the localized string
    /// is set, so the text is written before it is measured.
    /// </summary>
    private void SetQuoteText(KnowledgePanelEntryData data)
    {
        // An entry without a quote returns before the stretch below, so nothing fills the space
        // under the last shown section.
        if (string.IsNullOrEmpty(data.quoteHash))
        {
            WELVEREL_Utils.ToggleAlpha(quoteSection, false);
            return;
        }

        WELVEREL_Utils.ToggleAlpha(quoteSection, true);
        WELVEREL_Utils.SetLocFormatStringFromHash(quoteText, data.quoteHash);
        
        quoteXfm.anchoredPosition = new Vector2(quoteXfm.anchoredPosition.x, offsetY);
        float height = quoteText.preferredHeight;
        
        quoteXfm.sizeDelta = new Vector2(quoteXfm.sizeDelta.x, height);
        offsetY -= height;

        SetAlternatingBgColor(quoteImage);
        // The container's bottom edge sits at the negated container height in signed y; when the
        // stacked content ends short of it, the quote is stretched so its bottom meets it. For
        // example, with a container height of 600 and a quote at -500, the quote height becomes 600 + -500.
        if (offsetY > -containerXfm.sizeDelta.y)
        {
            quoteXfm.sizeDelta = new Vector2(quoteXfm.sizeDelta.x, containerXfm.sizeDelta.y + quoteXfm.anchoredPosition.y);
        }
    }

    /// <summary>
    /// Sized from the text like the quote, plus the inner text's vertical offset counted twice; a
    /// preferred height of 120 with the text at y -12 gives a section height of 144.
    /// </summary>
    private void SetLongDescription(KnowledgePanelEntryData data)
    {
        if (string.IsNullOrEmpty(data.longDescriptionHash))
        {
            WELVEREL_Utils.ToggleAlpha(longDescriptionSection, false);
            return;
        }

        WELVEREL_Utils.ToggleAlpha(longDescriptionSection, true);
        WELVEREL_Utils.SetLocFormatStringFromHash(longDescription, data.longDescriptionHash);

        longDescriptionXfm.anchoredPosition = new Vector2(longDescriptionXfm.anchoredPosition.x, offsetY);
        float height = longDescription.preferredHeight + 
                       Mathf.Abs(longDescriptionTextXfm.anchoredPosition.y) * 2;
        
        longDescriptionXfm.sizeDelta = new Vector2(longDescriptionXfm.sizeDelta.x, height);
        offsetY -= height;
        
        SetAlternatingBgColor(longDescriptionImage);
    }

    /// <summary>
    /// Pattern shared by the six field rows: a set hash shows the row, fills its text, places it at
    /// offsetY and lowers offsetY by the row's own fixed sizeDelta height; an empty or null hash
    /// toggles its canvas group off, clears its text and leaves offsetY unchanged, so the next
    /// section moves up into its place.
    /// </summary>
    private void SetCategorySection(KnowledgePanelEntryData data)
    {
        if (!string.IsNullOrEmpty(data.categoryHash))
        {
            WELVEREL_Utils.ToggleAlpha(categorySection, true);
            WELVEREL_Utils.SetLocFormatStringFromHash(categoryField, data.categoryHash);
            categoryXfm.anchoredPosition = new Vector2(categoryXfm.anchoredPosition.x, offsetY);
            offsetY -= categoryXfm.sizeDelta.y;
            
            SetAlternatingBgColor(categoryImage);
        }
        else
        {
            WELVEREL_Utils.ToggleAlpha(categorySection, false);
            WELVEREL_Utils.SetTextIfChanged(categoryField, string.Empty);
        }
    }
    
    /// <summary>
    /// Second field row, placed under the category row when that is shown.
    /// </summary>
    private void SetTechTreeSection(KnowledgePanelEntryData data)
    {
        if (!string.IsNullOrEmpty(data.techTreeHash))
        {
            WELVEREL_Utils.ToggleAlpha(techTreeSection, true);
            WELVEREL_Utils.SetLocFormatStringFromHash(techTreeField, data.techTreeHash);
            techTreeXfm.anchoredPosition = new Vector2(techTreeXfm.anchoredPosition.x, offsetY);
            offsetY -= techTreeXfm.sizeDelta.y;

            SetAlternatingBgColor(techTreeImage);
        }
        else
        {
            WELVEREL_Utils.ToggleAlpha(techTreeSection, false);
            WELVEREL_Utils.SetTextIfChanged(techTreeField, string.Empty);
        }
    }

    /// <summary>
    /// Third field row; same pattern as the category row.
    /// </summary>
    private void SetFuelSection(KnowledgePanelEntryData data)
    {
        if (!string.IsNullOrEmpty(data.fuelHash))
        {
            WELVEREL_Utils.ToggleAlpha(fuelSection, true);
            WELVEREL_Utils.SetLocFormatStringFromHash(fuelField, data.fuelHash);
            fuelXfm.anchoredPosition = new Vector2(fuelXfm.anchoredPosition.x, offsetY);
            offsetY -= fuelXfm.sizeDelta.y;
            
            SetAlternatingBgColor(fuelImage);
        }
        else
        {
            WELVEREL_Utils.ToggleAlpha(fuelSection, false);
            WELVEREL_Utils.SetTextIfChanged(fuelField, string.Empty);
        }
    }
    
    /// <summary>
    /// Fourth field row; same pattern as the category row.
    /// </summary>
    private void SetBiomeSection(KnowledgePanelEntryData data)
    {
        if (!string.IsNullOrEmpty(data.biomeHash))
        {
            WELVEREL_Utils.ToggleAlpha(biomeSection, true);
            WELVEREL_Utils.SetLocFormatStringFromHash(biomeField, data.biomeHash);
            
            biomeXfm.anchoredPosition = new Vector2(biomeXfm.anchoredPosition.x, offsetY);
            offsetY -= biomeXfm.sizeDelta.y;
            
            SetAlternatingBgColor(biomeImage);
        }
        else
        {
            WELVEREL_Utils.ToggleAlpha(biomeSection, false);
            WELVEREL_Utils.SetTextIfChanged(biomeField, string.Empty);
        }
    }

    /// <summary>
    /// Alpha is 0.5 when darkBg is set and 0 otherwise, written only when it differs; the flag
    /// flips on every call, and only shown sections call this, so hidden ones do not break the
    /// alternation.
    /// </summary>
    private void SetAlternatingBgColor(Image img)
    {
        float alpha = darkBg ? 0.5f : 0f;
        Color c = img.color;
        if (c.a != alpha)
        {
            c.a = alpha;
            img.color = c;
        }
        
        darkBg = !darkBg;
    }
    

    /// <summary>
    /// Fifth field row; same pattern as the category row.
    /// </summary>
    private void SetHarvestableSection(KnowledgePanelEntryData data)
    {
        if (!string.IsNullOrEmpty(data.harvestableHash))
        {
            WELVEREL_Utils.ToggleAlpha(harvestableSection, true);
            WELVEREL_Utils.SetLocFormatStringFromHash(harvestableField, data.harvestableHash);
            
            harvestableXfm.anchoredPosition = new Vector2(harvestableXfm.anchoredPosition.x, offsetY);
            offsetY -= harvestableXfm.sizeDelta.y;
            
            SetAlternatingBgColor(harvestableImage);
        }
        else
        {
            WELVEREL_Utils.ToggleAlpha(harvestableSection, false);
            WELVEREL_Utils.SetTextIfChanged(harvestableField, string.Empty);
        }
    }
    
    /// <summary>
    /// Sixth and last field row, stacked just before the long description.
    /// </summary>
    private void SetYieldSection(KnowledgePanelEntryData data)
    {
        if (!string.IsNullOrEmpty(data.yieldHash))
        {
            WELVEREL_Utils.ToggleAlpha(yieldSection, true);
            WELVEREL_Utils.SetLocFormatStringFromHash(yieldField, data.yieldHash);
            yieldXfm.anchoredPosition = new Vector2(yieldXfm.anchoredPosition.x, offsetY);
            offsetY -= yieldXfm.sizeDelta.y;
            
            SetAlternatingBgColor(yieldImage);
        }
        else
        {
            WELVEREL_Utils.ToggleAlpha(yieldSection, false);
            WELVEREL_Utils.SetTextIfChanged(yieldField, string.Empty);
        }
    }

    /// <summary>
    /// When all four field hashes are empty the whole block is toggled off and neither offsetY nor
    /// darkBg changes; label hashes alone do not show it.
    /// </summary>
    private void SetStatistics(KnowledgePanelEntryData data)
    {
        if (string.IsNullOrEmpty(data.statistic1FieldHash) && 
            string.IsNullOrEmpty(data.statistic2FieldHash) &&
            string.IsNullOrEmpty(data.statistic3FieldHash) &&
            string.IsNullOrEmpty(data.statistic4FieldHash))
        {
            WELVEREL_Utils.ToggleAlpha(statisticLabelSection, false);
            WELVEREL_Utils.ToggleAlpha(statistic1Section, false);
            WELVEREL_Utils.ToggleAlpha(statistic2Section, false);
            WELVEREL_Utils.ToggleAlpha(statistic3Section, false);
            WELVEREL_Utils.ToggleAlpha(statistic4Section, false);
            return;
        }
        
        WELVEREL_Utils.ToggleAlpha(statisticLabelSection, true);
        // The block starts at offsetY and first reserves the label header's height, then the rows
        // stack below it.
        statisticLabelSectionXfm.anchoredPosition = new Vector2(statisticLabelSectionXfm.anchoredPosition.x, offsetY);
        offsetY -= statisticLabelXfm.sizeDelta.y;
        
        SetStatistic1Section(data);
        SetStatistic2Section(data);
        SetStatistic3Section(data);
        SetStatistic4Section(data);

        // The block's height spans from its top to the end of its last row: placed at -300 with a
        // 30-high header and two 40-high rows, offsetY ends at -410 and the height is -300 - -410
        // = 110.
        statisticLabelSectionXfm.sizeDelta = new Vector2(statisticLabelSectionXfm.sizeDelta.x, statisticLabelSectionXfm.anchoredPosition.y - offsetY);
        // The whole block takes a single background shade, toggled once after all its rows.
        SetAlternatingBgColor(statisticSectionImage);
    }
    
    /// <summary>
    /// Places one statistic row at offsetY. A row with a set field is shown even when its label
    /// hash is empty; the label is still written and a warning that includes the field object is
    /// logged.
    /// </summary>
    private void SetStatisticSectionHelper(in string fieldHash, in string labelHash, CanvasGroup sectionCg, 
        TextMeshProUGUI field, TextMeshProUGUI label, RectTransform xfm)
    {
        if (!string.IsNullOrEmpty(fieldHash))
        {
            WELVEREL_Utils.ToggleAlpha(sectionCg, true);
            
            WELVEREL_Utils.SetLocFormatStringFromHash(field, fieldHash);
            WELVEREL_Utils.SetLocFormatStringFromHash(label, labelHash);

            xfm.anchoredPosition = new Vector2(xfm.anchoredPosition.x, offsetY);
            // The baseline is the row's current sizeDelta, which this method overwrites, so a row
            // grown for one entry stays at least that tall for later entries on the same panel.
            float height = xfm.sizeDelta.y;
            if (field.preferredHeight > xfm.sizeDelta.y + statisticFieldHeightThreshold)
            {
                height = field.preferredHeight;
            }
            xfm.sizeDelta = new Vector2(xfm.sizeDelta.x, height);
            offsetY -= height;

            if (string.IsNullOrEmpty(labelHash))
            {
                Debug.LogWarning($"KnowledgePanelEntryData has an empty statistic label but set field, {field}", field);
                return;
            }
        }
        else
        {
            // Rows with an empty field are toggled off and cleared, and take no space in the
            // stack.
            WELVEREL_Utils.ToggleAlpha(sectionCg, false);
            WELVEREL_Utils.SetTextIfChanged(field, string.Empty);
            WELVEREL_Utils.SetTextIfChanged(label, string.Empty);
        }
    }
    
    /// <summary>
    /// Rows 1 to 4 are filled in this order from SetStatistics, so each stacks under the previous
    /// shown row.
    /// </summary>
    private void SetStatistic1Section(KnowledgePanelEntryData data)
    {
        SetStatisticSectionHelper(in data.statistic1FieldHash, in data.statistic1LabelHash, statistic1Section, statistic1Field, statistic1Label, statistic1Xfm);
    }

    private void SetStatistic2Section(KnowledgePanelEntryData data)
    {
        SetStatisticSectionHelper(in data.statistic2FieldHash, in data.statistic2LabelHash, statistic2Section, statistic2Field, statistic2Label, statistic2Xfm);
    }
    
    private void SetStatistic3Section(KnowledgePanelEntryData data)
    {
        SetStatisticSectionHelper(in data.statistic3FieldHash, in data.statistic3LabelHash, statistic3Section, statistic3Field, statistic3Label, statistic3Xfm);
    }
    
    private void SetStatistic4Section(KnowledgePanelEntryData data)
    {
        SetStatisticSectionHelper(in data.statistic4FieldHash, in data.statistic4LabelHash, statistic4Section, statistic4Field, statistic4Label, statistic4Xfm);
    }
}
