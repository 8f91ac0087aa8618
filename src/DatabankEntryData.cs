/*
 * Asset for one databank entry, with title and long-description text kept out of serialization
 * beside their hash strings, a link, a category, a knowledge panel and a redacted flag; IsValid
 * requires a uniqueId of 0 or more.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

public class DatabankEntryData : UniqueIdScriptableObject
{
    [NonSerialized] public string title;
    public string titleHash;
    public string link;
    [NonSerialized, TextArea(5, 10)] public string longDescription;
    public string longDescriptionHash;
    public DatabankCategoryData category;
    public KnowledgePanelEntryData knowledgePanel;

    // we need the ability to make secret entries
    [Space(10)]
    public bool redacted;

    public bool IsValid()
    {
        return this.uniqueId > -1;
    }

}
