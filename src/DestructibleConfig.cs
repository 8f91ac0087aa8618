/*
 * Obsolete component that turns an object's volume into a health value between the configured
 * minimum and maximum start health. The returned Instance begins at full health with an empty
 * resource list; the bundles are not read here.
 */
using UnityEngine;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

[System.Obsolete]
public class DestructibleConfig : MonoBehaviour
{
    [SerializeField]
    private string displayName;

    [Space(10)]
    [SerializeField]
    private int minBreakStrength = 1;

    [Space(10)]
    [SerializeField]
    private int minStartHealth = 1;
    [SerializeField]
    private int maxStartHealth = 1;

    [Space(10)]
    [SerializeField]
    private float minVolume;
    [SerializeField]
    private float maxVolume;

    [SerializeField]
    private List<ResourceBundle> bundles;

    [System.Serializable]
    public class ResourceBundle
    {
        public ResourceInfo info;
        public int minQuantity;
        public int maxQuantity;
        [Range(0, 1)]
        public float probability;
    }

    public DestructibleConfig.Instance GetConfigInstance(float volume)
    {
        // The scalar is 1 at minVolume and 0 at maxVolume, so smaller objects get health nearer
        // maxStartHealth; e.g. volumes 0..10 and volume 2.5 give 0.75, and health 1..5 then gives
        // 4.
        float volumeScalar = Mathf.Clamp01((maxVolume - volume) / (maxVolume - minVolume));
        // The clamp keeps the rounded lerp inside the configured health range.
        int maxHealth = Mathf.Clamp(Mathf.RoundToInt(Mathf.Lerp(minStartHealth, maxStartHealth, volumeScalar)), minStartHealth, maxStartHealth);

        List<ResourceStack> resourcesToSeed = new List<ResourceStack>();

        return new DestructibleConfig.Instance(displayName, minBreakStrength, maxHealth, resourcesToSeed);
    }



    public class Instance
    {
        private string displayName;

        public int maxHealth;
        public int currentHealth;

        public List<ResourceStack> resources = new List<ResourceStack>();

        /// <summary>
        /// currentHealth starts equal to maxHealth.
        /// </summary>
        public Instance(string displayName, int minBreakStrength, int maxHealth, List<ResourceStack> resources)
        {
            this.displayName = displayName;

            this.maxHealth = maxHealth;
            currentHealth = maxHealth;

            this.resources = resources;
        }
    }
}
