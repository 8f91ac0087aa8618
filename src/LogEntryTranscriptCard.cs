/*
 * Shows one localised transcript line in its speaker's colour and reports its height for the entry
 * card's layout. Set must run first, since it caches the RectTransform that SetHeight uses. When
 * expanded, SetHeight uses GetHeight; when collapsed, it stretches the card to the taller of the
 * minimum and the speaker column.
 */
using NaughtyAttributes;
using System;
using TMPro;
using UnityEngine;

public class LogEntryTranscriptCard : CardUI<NarrativeEntryData>
{
    [SerializeField]
    private TextMeshProUGUI transcription;
    [SerializeField]
    private RectTransform transcriptionXfm;

    [SerializeField]
    private float _minHeight = 17f;

    [ReadOnly, SerializeField]
    private float preferredHeight = 0f;

    private RectTransform xfm;

    public override void Set(NarrativeEntryData entry)
    {
        if (xfm == null)
        {
            xfm = GetComponent<RectTransform>();
        }

        WELVEREL_Utils.SetLocFormatString(this.transcription, entry.shortText, Array.Empty<object>());
        // Measured once, right after the text is set; GetHeight returns the larger of this and
        // _minHeight, so a 12-unit line reports 17.
        this.preferredHeight = this.transcription.preferredHeight;

        SpeakerInfo speakerInfo = GameDefines.instance.GetSpeakerInfo(entry.speaker);

        if (speakerInfo != null)
        {
            this.transcription.color = speakerInfo._textColor;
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

    public void SetHeight(bool parentContainerCollapsed, float speakerGroupHeight)
    {
        if (parentContainerCollapsed)
        {
            xfm.sizeDelta = new Vector2(xfm.sizeDelta.x, Mathf.Max(_minHeight, speakerGroupHeight));
            return;
        }
        xfm.sizeDelta = new Vector2(xfm.sizeDelta.x, GetHeight());
    }

    public float GetHeight()
    {
        return Mathf.Max(_minHeight, this.preferredHeight);
    }
}
