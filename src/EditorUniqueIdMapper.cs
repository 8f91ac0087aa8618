/*
 * Two ScriptableObject assets for tracking unique ids: the mapper holds one mapping asset per
 * content category, and each mapping holds a list of name, guid and id records. UpdateData
 * rebuilds a mapping from a list of UniqueIdScriptableObject assets, skipping null entries and
 * sorting by id. MappingInfo orders records by id alone but tests equality by id, name and guid.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[CreateAssetMenu(fileName = "EditorUniqueIdMapper", menuName = "Defines/Editor Unique Id Mapper", order = 1)]
public class EditorUniqueIdMapper : ScriptableObject
{
    private static EditorUniqueIdMapper _instance;

    public static EditorUniqueIdMapper instance
    {
        get
        {
            return null;
        }
    }

    public EditorUniqueIdMapping resources;
    public EditorUniqueIdMapping schematicsRecipeEntries;
    public EditorUniqueIdMapping unlocks;
    public EditorUniqueIdMapping upgrades;
    public EditorUniqueIdMapping gatedDoorConfigurations;
    public EditorUniqueIdMapping narrativeEntries;
    public EditorUniqueIdMapping databankEntries;
    public EditorUniqueIdMapping databankCategories;
    public EditorUniqueIdMapping knowledgePanelEntries;
    public EditorUniqueIdMapping keyItemEntries;
    public EditorUniqueIdMapping schematicsHeaderEntries;
    public EditorUniqueIdMapping schematicsSubHeaderEntries;
    public EditorUniqueIdMapping quests;
    public EditorUniqueIdMapping streamableDataEntries;

    public static void TryUpdateData()
    {
    }

    [Serializable]
    public class DebugMappingInfo
    {
        public EditorUniqueIdMapping data;
    }
}

[CreateAssetMenu(fileName = "EditorUniqueIdMapping", menuName = "Defines/Editor Unique Id Mapping", order = 1)]
public class EditorUniqueIdMapping : ScriptableObject
{
    [Tooltip("Prior unique id mappings we want to enforce unique id parity with, via ReassignIdsToMatchPriorReferenceVersion context menu command")]
    public EditorUniqueIdMapping refData;

    [Tooltip("Auto-generated data tracking names, GUID's and unique ids for CSV-generated UniqueIdScriptableObject's")]
    public List<MappingInfo> data = new List<MappingInfo>();

    [ContextMenu("Clear")]
    public void Clear()
    {
        // Casting to object makes this a plain reference check; a missing list is recreated so
        // that Clear always has a list to work on.
        if ((object)data == null)
            data = new List<MappingInfo>();
        data.Clear();
    }

    public void UpdateData<T>(in List<T> sourceList) where T : UniqueIdScriptableObject
    {
        // Every earlier record is discarded, so the result reflects only the assets in sourceList.
        data.Clear();
        for (int i = 0; i < sourceList.Count; i++)
        {
            // Skipping null entries means the mapping can hold fewer records than sourceList.
            if (sourceList[i] == null)
                continue;
            UniqueIdScriptableObject asset = (UniqueIdScriptableObject)sourceList[i];
            data.Add(MappingInfo.Create(in asset));
        }
        // Uses MappingInfo's IComparable, so records come out in ascending id order; List.Sort is
        // not stable, so records with equal ids may come out in either order.
        data.Sort();
    }

    public void UpdateStreamableDataEntries(in List<string> guids)
    {
    }

    [Serializable]
    public class MappingInfo : IComparable<MappingInfo>, IEquatable<MappingInfo>
    {
        public string name;
        public string guid = "";
        public int id;

        /// <summary>
        /// compares two MappingInfo objects based on just the object id value
        /// </summary>
        public static int CompareTo(MappingInfo a, MappingInfo b)
        {
            // int.CompareTo returns the sign directly, so very large or negative ids cannot
            // overflow as a subtraction would.
            return a.id.CompareTo(b.id);
        }

        /// <summary>
        /// compares this MappingInfo object to the other object based on just the object id
        /// </summary>
        public int CompareTo(MappingInfo other)
        {
            return CompareTo(this, other);
        }

        public bool Equals(MappingInfo other)
        {
            // Requires other and its name and guid to be non-null; two records with the same id
            // but different guids sort as equal yet are not Equal.
            return other.id == id && other.name.Equals(name) && other.guid.Equals(guid);
        }

        public static MappingInfo Create(in UniqueIdScriptableObject obj)
        {
            // The guid starts empty rather than being read from the asset, and the id is copied
            // from the asset's uniqueId.
            return new MappingInfo()
            {
                name = obj.name,
                guid = "",
                id = obj.uniqueId,
            };
        }
    }
}
