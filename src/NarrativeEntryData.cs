/*
 * Holds one narrative line as a data asset: short, phonetic and long text, a speaker, a voice-over
 * key, display timing and playback flags, plus links to entries that can follow or stand in for
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

public class NarrativeEntryData : UniqueIdScriptableObject
{
    public string entry;

    public enum Speaker
    {
        None = 0, // N/A
        Yourself = 1,
        System = 2, // "System: text"
        Sparks = 3, // "Sparks: text"
        Paladin = 4, // "Paladin: text"
        SparksRadio = 5, // "Sparks (radio): text"
        Cutscene = 6, // use this for cutscene exclusive dialogue that should also appear in the log
        /// <summary>
        /// These values have no explicit number, so each is one more than the previous, starting at
        /// 7.
        /// </summary>
        Unknown,
        TapwireA,
        TapwireB,
        EnvironmentalObject,
        Cutscene2,
        TapwirePlaybackSparks,
        TapwirePlaybackPaladin
    }

    /// <summary>
    /// Compares speakers by value and hashes each by its integer value, so collections keyed by
    /// Speaker can use it in place of the default enum comparison.
    /// </summary>
    public struct EnumComparerSpeaker : IEqualityComparer<Speaker>
    {
        public bool Equals(Speaker x, Speaker y) => x == y;
        public int GetHashCode(Speaker obj) => (int) obj;
    }

    [TextArea] public string shortText;

    [TextArea] public string shortTextPhonetic;

    [TextArea] public string longText;
    public NarrativeEntryData next;
    public NarrativeEntryData alt;
    public NarrativeEntryData noYamaAlt;

    public float durationOnScreen = -1;
    public float delayBetweenEntries = -1;

    public string shortTextVOKey;
    public Speaker speaker;

    [SerializeField] [TextArea] private string _lastProcessedTtsVO;
    
    public bool addToLogAfterFirstPlayback;
    public bool onlyPlayForInstigatingPlayer;

    [Space(10)]
    public bool redacted;
}
