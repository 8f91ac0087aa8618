/*
 * Shows one speaker's name, with every "Radio" substring removed, in that speaker's text colour;
 * null info leaves the previous text. SetOffset looks up the RectTransform on first use and
 * changes only the y position.
 */
using TMPro;
using UnityEngine;

public class LogEntrySpeakerNameCard : CardUI<SpeakerInfo>
{
    [SerializeField]
    private TextMeshProUGUI speaker;

    private RectTransform xfm;

    public override void Set(SpeakerInfo speakerInfo)
    {
        if(speakerInfo != null)
        {
            WELVEREL_Utils.SetLocFormatString(this.speaker, speakerInfo._displayName.Replace("Radio", ""));
            this.speaker.color = speakerInfo._textColor;
        }
    }

    public void SetOffset(float offsetY)
    {
        if (xfm == null)
        {
            xfm = GetComponent<RectTransform>();
        }
        xfm.anchoredPosition = new Vector2(xfm.anchoredPosition.x, offsetY);
    }
}
