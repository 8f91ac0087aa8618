/*
 * A designer-created asset listing tutorial quest data, trigger-zone tags and quest-marker names.
 * It also turns a type name into a new ProgressionCondition instance. The shared instance is taken
 * from the quest system's assigned asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Tutorial Defines", menuName = "Defines/Tutorial Defines")]
public class TutorialDefines : ScriptableObject
{
    [SerializeField]
    private List<QuestData> _questData;
    public List<QuestData> questData { get { return _questData; } }

    [SerializeField]
    private List<string> _triggerZoneTags;
    public List<string> triggerZoneTags { get { return _triggerZoneTags; } }

    [SerializeField]
    private List<string> _questMarkers;
    public List<string> questMarkers { get { return _questMarkers; } }

    private IEnumerable<Type> allProgressionConditions;
    public ProgressionCondition GetProgressionConditionFromTypeName(string typeName)
    {
        // The type scan runs once, on the first lookup, and is cached after that.
        if (allProgressionConditions == null)
        {
            allProgressionConditions = WELVEREL_Utils.GetInheritedTypes<ProgressionCondition>();
        }

        foreach (var type in allProgressionConditions)
        {
            // Matching uses the short type name, so the first type found wins if two share a name.
            // Each match returns a new instance built with the parameterless constructor, and no
            // match returns null.
            if (type.Name == typeName)
            {
                return (ProgressionCondition)Activator.CreateInstance(type);
            }
        }

        return null;
    }

    private static TutorialDefines _instance;

    public static TutorialDefines instance
    {
        get { return PlayerQuestSystem.instance.tutorialDefines; }
    }
}
