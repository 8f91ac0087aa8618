/*
 * Stores an ordered list of placement options as a project asset, each pairing a
 * PlacementDefinition with a density or fixed count, collision rules and an optional throw origin.
 * A throw origin naming another option is kept as a name and resolved to an index by looking it up
 * in the parent group's list, so option order and names matter. The ThrowDistanceIs helpers and
 * GetValidPlacementNames feed the inspector attributes that show fields and fill the origin
 * dropdown.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
[CreateAssetMenu(fileName = "Spawn Group", menuName = "Spawn Group", order = 0)]
public class SpawnGroup : ScriptableObject
{
    public PlacementOption[] placementOptions;

    [System.Serializable]
    public class PlacementOption
    {
        public string name;
        [Expandable]
        public PlacementDefinition placementDefinition;

        /// <summary>
        /// Chooses between density and fixedSpawnRate; the inspector shows only the one in use.
        /// </summary>
        public bool useFixedSpawnRate;


        [AllowNesting]
        [HideIf("useFixedSpawnRate")]
        [Tooltip("Multiplier on how many objects to place")]
        public float density;

        [Tooltip("Don't place decorations that would collide with decorations placed by a previous placement option")]
        [FormerlySerializedAs("ignoreIncomingCollisions")]
        public bool ignorePastColliders = true;
        [Tooltip("Don't place decorations that would collide with decorations placed by this placement option")]
        [FormerlySerializedAs("ignoreIncomingCollisions")]
        public bool ignorePresentColliders = true;
        [Tooltip("Don't allow future decorations that would collide with decorations placed by this placement option")]
        [FormerlySerializedAs("ignoreOutgoingCollisions")]
        public bool ignoreFutureColliders = true;
        [AllowNesting]
        [ShowIf("useFixedSpawnRate")]
        [Tooltip("How many objects to place")]
        public int fixedSpawnRate = 1;
        [HideInInspector]
        public bool useThrowDistance = false;

        [Tooltip("The origin of the throw distance, if any")]
        public ThrowDistanceOrigin throwDistanceOrigin;

        //hard sync in edit-time by placement name
        public int throwOriginIndex = 0;
        /// <summary>
        /// The dropdown values come from GetValidPlacementNames, so only earlier options can be
        /// chosen.
        /// </summary>
        [DropdownAttribute("GetValidPlacementNames")]
        [ShowIf("ThrowDistanceIsPlacement")]
        [Tooltip("Which element name to use as the origin of throws")]
        public string throwOrigin;

        [MinMaxSlider(0, 10)]
        [AllowNesting]
        [ShowIf("ThrowDistanceIsActive")]
        [Tooltip("Minimum and maximum range to place objects around the throw origin")]
        public Vector2 throwDistanceRange;
        [AllowNesting]
        [ShowIf("ThrowDistanceIsActive")]
        [Tooltip("Exponent controlling distribution of distances around the throw origin")]
        [FormerlySerializedAs("throwDistanceStrength")]
        public float throwDistanceFalloff = 1;

        [AllowNesting]
        [ShowIf("ThrowDistanceIsMaterial")]
        [Tooltip("What voxel material to place objects near")]
        public VoxelMaterial material;

        /// <summary>
        /// Needed for every name lookup; when it is null, both name lists come back without any
        /// option names.
        /// </summary>
        [HideInInspector]
        public SpawnGroup parentGroup;

        // IMPORTANT
        [System.NonSerialized]
        public List<GameObject> placed_objects;

        public bool ThrowDistanceIsActive()
        {
            return throwDistanceOrigin != ThrowDistanceOrigin.None;
        }

        public bool ThrowDistanceIsPlacement()
        {
            return throwDistanceOrigin == ThrowDistanceOrigin.Placement;
        }

        public bool ThrowDistanceIsMaterial()
        {
            return throwDistanceOrigin == ThrowDistanceOrigin.Material;
        }

        public bool ThrowDistanceIsWalls()
        {
            return throwDistanceOrigin == ThrowDistanceOrigin.Walls;
        }

        /// <summary>
        /// Offers an empty choice plus the names of only those options that come before this one,
        /// matched by reference; for [A, B, C] called on C, it returns "", A, B.
        /// </summary>
        public List<string> GetValidPlacementNames()
        {
            List<string> list = new List<string>();
            list.Add("");
            if(parentGroup != null)
                foreach (PlacementOption option in parentGroup.placementOptions)
                {
                    if (option == this)
                    {
                        break;
                    }
                    list.Add(option.name);
                }
            return list;
        }

        /// <summary>
        /// Includes every option, including this one and any duplicates, so IndexOf finds the first
        /// option with a matching name.
        /// </summary>
        public List<string> GetAllPlacementNames()
        {
            List<string> list = new List<string>();
            if (parentGroup != null)
                foreach (PlacementOption option in parentGroup.placementOptions)
                {
                    list.Add(option.name);
                }
            return list;
        }

        /// <summary>
        /// Starts at -1, which makes play-mode lookups fall through to the name search.
        /// </summary>
        int foundThrowIndex = -1;

        //throw index is harsh. Make sure you don't move things around.
        //could be repaired by listing the objects...
        public int GetThrowIndex()
        {
            // In play mode, a stored index of 0 or more is returned directly, skipping the name
            // search.
            if(Application.isPlaying)
            {
                if(foundThrowIndex > -1) return foundThrowIndex;
                if(throwOrigin == "") return 0;
                // A missing name gives IndexOf -1, which the clamp turns into 0; with options [A,
                // B, C], "B" gives 1 and "X" gives 0, the same result as an empty name or A.
                return Mathf.Clamp(GetAllPlacementNames().IndexOf(throwOrigin), 0, 99999);
            }
            else
            {
                if (throwOrigin == "") return 0;
                return Mathf.Clamp(GetAllPlacementNames().IndexOf(throwOrigin), 0, 99999);
            }
        }
    }

    public enum ThrowDistanceOrigin
    {
        None, Placement, Center, Material, Walls
    }
}
