/*
 * A project asset, made from the Tools menu, that holds a serialized list of prefab find and
 * replace pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Asset Swapper", menuName = "Tools/Asset Swapper")]
public class AssetSwapper : ScriptableObject
{
    [SerializeField]
    private List<FindReplacePair> findReplacePairs;

    [Serializable]
    public class FindReplacePair
    {
        [Tooltip("For reestablishing prefab references if they disappear for some reason")]
        public bool useReplacePrefabName;

        /// <summary>
        /// AllowNesting lets the HideIf attribute work inside this nested serializable class;
        /// findPrefab is hidden whenever useReplacePrefabName is set.
        /// </summary>
        [NaughtyAttributes.AllowNesting()]
        [NaughtyAttributes.HideIf(nameof(useReplacePrefabName))]
        public GameObject findPrefab;
        public GameObject replacePrefab;
    }
}
