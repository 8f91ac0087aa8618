using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// Asset holding light settings captured from scene lights so they can be recreated when streamed
/// in.
/// </summary>
public class StreamableLight : ScriptableObject
{
    [System.Serializable]
    public struct LightData
    {
        public bool mainLightEnabled;
        public LightType lightType;

        public float range;
        public float intensity;
        public float angle;
        public Color color;

        [Space(10)]
        public bool useFastGI;

        public float rangeMultiplier; // To be set at runtime before streaming starts
        public float intensityMultiplier; // To be set at runtime before streaming starts

        public float minRange; // To be set at runtime before streaming starts
        public float maxRange; // To be set at runtime before streaming starts = range

        [Space(10)]
        public Vector3 offset; // Account for if light is parented to an emitter
        public Quaternion rotation;

        /// <summary>
        /// offset and rotation take world space from the transform, not local values.
        /// </summary>
        public LightData(Light light)
        {
            mainLightEnabled = false; // We assume the main light is off when streaming
            lightType = light.type;

            range = light.range;
            intensity = light.intensity;
            angle = light.spotAngle;
            color = light.color;

            // Defaults here assume streamed lights use FastGI and start at their full authored
            // range; multipliers of 1 leave range and intensity unchanged.
            useFastGI = true;

            rangeMultiplier = 1;
            intensityMultiplier = 1;

            minRange = 0;
            maxRange = light.range;

            offset = light.transform.position;
            rotation = light.transform.rotation;
        }
    }

    [ReadOnly]
    public LightData[] lightData;
}
