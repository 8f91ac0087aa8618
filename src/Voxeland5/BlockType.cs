using System;
using UnityEngine;
using UnityEngine.Serialization;
#if UNITY_EDITOR
using UnityEditor;
using UnityEditorInternal;
#endif

namespace Voxeland5 {
    [Serializable]
    public class BlockType {
        [NonSerialized]
        public Texture2D mainTex;
        [NonSerialized]
        public Texture2D bumpMap;

        public float normalStrength;
        [NonSerialized, Space(10)]
        public Texture2D maskMap;

        [NonSerialized]
        public Texture2D metallicMap;
        [NonSerialized]
        public Texture2D smoothnessMap;
        public float metallicAmount;
        public float smoothnessAmount;

        [Space(10)]
        public Color emissionColor;
        public float emissionStrength;

        [Space(10), HideInInspector]
        public bool grass;

        [Space(10)]
        public Color mapColor;

        [HideInInspector]
        public string name = "Block";
        [Space(10), Range(0f, 2f)]
        public float height = 1;
        public float tiling = 1;

        [Range(0.01f, 0.5f)]
        public float triplanarBlend = 0.25f;

        //Shimmer
        [Space(10)]
        public float shimmerStrength;
        public float shimmerPower;

        public float sweepStrength = 0;

        [Space(10), Range(0.01f, 10f)]
        public float stochasticSamplingScale = 1;
        [Range(0.01f, 5f)]
        public float stochasticContrast = 1;

        //Spawn Ambient Particles
        [HideInInspector]
        public bool filledAmbient;
        //Spawn Prefabs
        [HideInInspector]
        public bool filledPrefab;

        [HideInInspector]
        public Transform[] prefabs = new Transform[0];

        [HideInInspector, Space(10)]
        public Color color = new Color(0.77f, 0.77f, 0.77f, 1.00f);
    }
}
