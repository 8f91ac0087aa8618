/*
 * Display data for one speaker: name, portrait, text colour.
 */
using System;
using UnityEngine;

[Serializable]
public class SpeakerInfo
{
	public NarrativeEntryData.Speaker _speaker;
	public string _displayName;
	public Sprite _speakerPortrait;
	public Color _textColor;
}
