/*
 * Asset describing how a tagged quest is presented: whether it is a priority, whether it starts
 * pinned, and which banner and sound accompany its start and completion.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Quest Tag", menuName = "Quest System/Quest Tag")]
public class QuestTag : ScriptableObject
{
    public enum QuestVisual
    {
        None,
        StartBanner,
        CompleteBanner
    }

    public enum QuestSound
    {
        None,
        NewQuest
    }

    public bool priority;
    public bool defaultPinned;

    public QuestVisual startVisual;
    public QuestSound startSound;

    public QuestVisual completeVisual;
    public QuestSound completeSound;
}
