/*
 * Shakes this object's local pose from a trauma value in [0,1]. AddTrauma raises trauma, and
 * Update lowers it linearly each frame. While trauma is above zero, Update offsets local rotation,
 * and optionally position, using Perlin samples scaled by trauma squared and
 * SettingsMenu.screenShakeIntensity. At zero trauma, the local pose cached in Start is restored.
 * Awake publishes the component as the static instance, so the last one to wake wins.
 */
using ProceduralNoiseProject;
using UnityEngine;

public class PerlinScreenShake : MonoBehaviour
{

    public static PerlinScreenShake instance;
    /// <summary>
    /// Trauma lost per second: at 0.5, full trauma fades out in 2 seconds.
    /// </summary>
    [SerializeField] private float traumaLinearDecay = 0.5f;
    /// <summary>
    /// The exponent turning trauma into shake strength: trauma 0.5 gives 0.25, so maxYaw 15 scales
    /// to at most 3.75 per unit of noise.
    /// </summary>
    private int power = 2;
    [SerializeField] private float maxYaw = 15f; // left-right
    [SerializeField] private float maxPitch = 15f; // up-down
    [SerializeField] private float maxRoll = 15f; // tilt 
    [SerializeField] private float maxOffset = 0.2f; // position offset
    [SerializeField] private float frequency = 5f;
    [SerializeField] private bool translationalShake = true;
    PerlinNoise pitchPerlin;
    PerlinNoise yawPerlin;
    PerlinNoise rollPerlin;
    Vector3 originalPos;
    Quaternion originalRot;
    float seed;

    private bool _shaking = false; public bool shaking
    {
        get { return trauma > 0; }
    }

    private float trauma = 0;
    /// <summary>
    /// Amounts of zero or less are ignored; additive 0.7 plus 0.5 clamps to 1, while non-additive
    /// keeps max(0.7, 0.5) = 0.7.
    /// </summary>
    public void AddTrauma(float amount = 1f, bool additive = true)
    {
        if (amount > 0f)
        {
            if (additive == true)
            {
                trauma = Mathf.Clamp01(trauma + amount);
            }
            else //aka, stronger shake takes priority over new shakes
            {
                trauma = Mathf.Clamp01(Mathf.Max(trauma, amount));
            }
        }
    }

    private float shake
    {
        get { return Mathf.Pow(trauma, power); }
    }

    void Awake()
    {
        PerlinScreenShake.instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // One noise generator per axis, each with a distinct first argument; position reuses the
        // same three samples as rotation.
        pitchPerlin = new PerlinNoise(1, frequency, 1);
        yawPerlin = new PerlinNoise(2, frequency, 1);
        rollPerlin = new PerlinNoise(3, frequency, 1);
        // The rest pose is cached once, so later changes to this transform made by other code are
        // overwritten on the next frame.
        originalPos = transform.localPosition;
        originalRot = transform.localRotation;
    }

    // Update is called once per frame
    void Update()
    {
        // Decay runs before the check, so new trauma already loses one frame's worth before it is
        // applied.
        trauma = Mathf.Clamp01(trauma - traumaLinearDecay * Time.deltaTime);
        if (shaking)
        {
            // Perlin-based 
            if (this.translationalShake)
            {
                transform.localPosition
                    = originalPos
                    + SettingsMenu.screenShakeIntensity * PerlinPosnHelper();
            }

            // While shaking, rotation is set straight to the noise angles and does not start from
            // originalRot.
            transform.localRotation = Quaternion.Euler(
                SettingsMenu.screenShakeIntensity * PerlinRotHelper());
        }
        else
        {
            transform.localPosition = originalPos; // use to reset to the original position when not shaking
            transform.localRotation = originalRot;
        }
    }

    Vector3 RandomPosnHelper()
    {
        return maxOffset * shake * new Vector3(
            Random.Range(-1f, 1f),
            Random.Range(-1f, 1f),
            Random.Range(-1f, 1f)
        );
    }

    Vector3 RandomRotHelper()
    {
        return shake * new Vector3(
            maxYaw * Random.Range(-1f, 1f),
            maxPitch * Random.Range(-1f, 1f),
            maxRoll * Random.Range(-1f, 1f)
        );
    }

    Vector3 PerlinPosnHelper()
    {
        return maxOffset * shake * new Vector3(
            pitchPerlin.Sample1D(Time.time * frequency),
            yawPerlin.Sample1D(Time.time * frequency),
            rollPerlin.Sample1D(Time.time * frequency)
        );
    }

    /// <summary>
    /// Each sample is taken at Time.time times frequency, so raising frequency speeds up the
    /// motion.
    /// </summary>
    Vector3 PerlinRotHelper()
    {
        return shake * new Vector3(
            maxPitch * pitchPerlin.Sample1D(Time.time * frequency),
            maxYaw * yawPerlin.Sample1D(Time.time * frequency),
            maxRoll * rollPerlin.Sample1D(Time.time * frequency)
        );
    }
}
