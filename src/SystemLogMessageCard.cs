/*
 * Displays one pooled system log entry. Set stores the message and writes its text, SetUISettings
 * sizes and colours the card for its message type, and SetPosition stacks it by index. Show and
 * Focus run a short highlight flash. Fade runs a fade-out whose handle is kept, so SystemLogUI can
 * start it once and stop it when the card is removed.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SystemLogMessageCard : CardUI<SystemMessageInfo>
{
    public RectTransform xfm;

    [Space(10)]
    [SerializeField] private TextMeshProUGUI messageText;
    [SerializeField] private Image[] messageIcons;
    [SerializeField] private Image[] sidebars;

    [SerializeField] private CanvasGroup highlightCG;
    [SerializeField] private float flashDuration = 0.8f;

    [Space(10)]
    public float fadeOutDuration = 0.5f;

    public SystemMessageInfo info;
    private bool isHighlighting;
    private Coroutine fadeCoroutine;

    public override void Set(SystemMessageInfo info)
    {
        this.info = info;
        Refresh();
    }

    public void SetPosition(int index, float spacing)
    {
        Vector2 anchoredPos = xfm.anchoredPosition;
        float cardHeight = xfm.sizeDelta.y;
        // Index 0 sits one spacing below the top. With spacing 5 and a card height of 40, index 2
        // lands at y = -(5 + 2*45) = -95.
        anchoredPos.y = -(spacing + index * (cardHeight + spacing));
        xfm.anchoredPosition = anchoredPos;
    }

    public void Refresh()
    {
        // info.ToString may rebuild the text from game state. If it throws, the exception is
        // discarded and the label keeps its previous text.
        try
        {
            WELVEREL_Utils.SetTextIfChanged(messageText, info.ToString());
        }
        catch
        {
        }
    }

    public void Focus()
    {
        // The isHighlighting flag keeps a second flash from starting while one is still running.
        if (!isHighlighting)
            StartCoroutine(FlashHighlight());
    }

    internal void SetUISettings(SystemLogUI.MessageCardUISettings settings)
    {
        Vector2 size = xfm.sizeDelta;
        size.x = settings.width;
        size.y = settings.height;
        xfm.sizeDelta = size;

        foreach (var barIcon in sidebars)
        {
            barIcon.color = settings.barColor;
        }
        foreach (var msgIcon in messageIcons)
        {
            msgIcon.sprite = settings.icon;
        }

        messageText.color = settings.textColor;
    }

    public override void Show()
    {
        base.Show();
        if (!isHighlighting)
            StartCoroutine(FlashHighlight());
    }

    IEnumerator FlashHighlight()
    {
        isHighlighting = true;

        float start = Time.time;
        WELVEREL_Utils.ToggleAlpha(highlightCG, true);

        // The highlight alpha falls from 1 toward 0 as TimeElapsed approaches 1 over
        // flashDuration.
        while (WELVEREL_Utils.TimeElapsed(start, flashDuration) < 1)
        {
            highlightCG.alpha = 1 - Mathf.Clamp01(WELVEREL_Utils.TimeElapsed(start, flashDuration));
            yield return null;
        }

        isHighlighting = false;
    }

    public void Fade()
    {
        if (fadeCoroutine == null)
            fadeCoroutine = StartCoroutine(FadeOut());
    }

    public void StopFade()
    {
        // The handle is cleared here, so Fade can start again on a reused card.
        if (fadeCoroutine != null)
        {
            StopCoroutine(fadeCoroutine);
            fadeCoroutine = null;
        }
    }

    /// <summary>
    /// Lowers the card's alpha over fadeOutDuration, then hides the group and clears the handle so
    /// Fade can run again.
    /// </summary>
    IEnumerator FadeOut()
    {
        float start = Time.time;
        while (WELVEREL_Utils.TimeElapsed(start, fadeOutDuration) < 1)
        {
            canvasGroup.alpha = 1 - Mathf.Clamp01(WELVEREL_Utils.TimeElapsed(start, fadeOutDuration));
            yield return null;
        }

        WELVEREL_Utils.ToggleAlpha(canvasGroup, false);

        fadeCoroutine = null;
    }
}
