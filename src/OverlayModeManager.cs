/*
 * Toggles an overlay mode by fading a global shader float between off and on. OnEnable publishes
 * the range, hardness and perimeter values and starts the mode off. Update flips the state on the
 * toggle input, stops any running fade and starts the opposite one. Both fades resume from the
 * shared intensity, so reversing mid-fade continues from the current level instead of jumping.
 */
using System.Collections;
using UnityEngine;

public class OverlayModeManager : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// None of these index constants are read in this class.
    /// </summary>
    public const int workingBgIndex = 0;
    public const int filterBgIndex = 1;
    public const int pauseBgIndex = 2;
    public const int errorBgIndex = 3;

    public const int workingMachineStatusIndex = 0;
    public const int errorMachineStatusIndex = 1;
    public const int pauseMachineStatusIndex = 2;
    public const int pauseIconIndex = 0;
    public const int needFuelIcon = 1;
    public const int needPowerIcon = 2;
    public const int noRecipeIcon = 3;
    public const int damagedIcon = 4;
    public const int needCrankingIcon = 5;
    public const int needAccumEnergyIcon = 6;

    #endregion

    [Space(10)]
    [SerializeField] private AnimationCurve overlayModeActivationCurve;

    #region  Settings

    [Header("Settings")]
    [SerializeField] private float range = 50;
    [SerializeField] private float hardness = 34;
    [SerializeField] private float perimeterEmission = 50;

    #endregion

    #region Animation

    [Header("Animation")]
    [SerializeField] private float overlayModeActivationDuration = 1.5f;
    [SerializeField] private float overlayModeDeactivationDuration = 1;

    #endregion

    private bool overlayModeActive;
    /// <summary>
    /// Linear fade progress 0..1, shared by both coroutines.
    /// </summary>
    private float overlayModeIntensity;

    void OnEnable()
    {
        ShaderIDManager.InitShaderIdsIfNeeded();
        Shader.SetGlobalFloat(ShaderIDManager.AltModeRange, range);
        Shader.SetGlobalFloat(ShaderIDManager.AltModePerimeterHardness, hardness);
        Shader.SetGlobalFloat(ShaderIDManager.PerimeterBoost, perimeterEmission);

        Shader.SetGlobalFloat(ShaderIDManager.AltModeOn, 0);
    }

    public void Update()
    {
        if(InputHandler.instance.ToggleOverlayMode == false)
        {
            return;
        }

        overlayModeActive = !overlayModeActive;
        // Stopping first keeps a single fade writing overlayModeIntensity at a time.
        StopAllCoroutines();
        if(overlayModeActive)
        {
            StartCoroutine(Activate());
        }
        else
        {
            StartCoroutine(Deactivate());
        }
    }

    IEnumerator Activate()
    {
        // Back-dates the start by the time already covered: at intensity 0.4 with a 1.5 s
        // duration, startTime is 0.6 s ago.
        float startTime = Time.time - (overlayModeIntensity * overlayModeActivationDuration);
        while(WELVEREL_Utils.TimeElapsed(startTime, overlayModeActivationDuration) < 1)
        {
            overlayModeIntensity = WELVEREL_Utils.TimeElapsed(startTime, overlayModeActivationDuration);
            Shader.SetGlobalFloat(ShaderIDManager.AltModeOn, overlayModeActivationCurve.Evaluate(overlayModeIntensity));
            yield return null;
        }
        // The final value is written directly, not through the curve.
        overlayModeIntensity = 1;
        Shader.SetGlobalFloat(ShaderIDManager.AltModeOn, overlayModeIntensity);
    }

    IEnumerator Deactivate()
    {
        // Back-dates by the part already faded out: at intensity 0.75 with a 1 s duration,
        // startTime is 0.25 s ago.
        float startTime = Time.time - ((1 - overlayModeIntensity) * overlayModeDeactivationDuration);
        while(WELVEREL_Utils.TimeElapsed(startTime, overlayModeDeactivationDuration) < 1)
        {
            overlayModeIntensity = (1 - WELVEREL_Utils.TimeElapsed(startTime, overlayModeDeactivationDuration));
            Shader.SetGlobalFloat(ShaderIDManager.AltModeOn, overlayModeActivationCurve.Evaluate(overlayModeIntensity));
            yield return null;
        }
        overlayModeIntensity = 0;
        Shader.SetGlobalFloat(ShaderIDManager.AltModeOn, overlayModeIntensity);
    }
}
