/*
 * Wraps a Unity `Slider`, keeping `currentValue` as the authoritative value and pushing it back
 * into the slider and an optional value label. There are three ways to set it: `Set` notifies
 * `OnChange` and writes through the slider's notifying setter, `SetWithoutNotify` only updates
 * visuals, and `OnValueChange` reports a value the user dragged. `StepValue` moves by
 * `sliderStepMultiplier` for button or controller input.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using NaughtyAttributes;

public class SliderUI : MonoBehaviour
{
    public Slider slider;
    [SerializeField] private float sliderStepMultiplier = .1f;
    [SerializeField]
    private bool showValue;
    [ShowIf("showValue")]
    [SerializeField]
    private bool showValueOutOfMaxFormat;
    [ShowIf("showValue")]
    [SerializeField]
    private bool showValueAsPercentage;
    [SerializeField]
    private CanvasGroup sliderValueCG;
    [SerializeField]
    private TextMeshProUGUI valueText;
    [SerializeField]
    private bool enforceStepsForMouse;
    private float currentValue;

    /// <summary>
    /// When set, this formatter overrides every other label format.
    /// </summary>
    private System.Func<float, string> customValueFormatFunc;

    public System.Action<float> OnChange;

    public void Refresh(bool notify)
    {
        // Casting to object compares the raw reference and skips Unity's overloaded null check.
        if ((object)sliderValueCG != null)
        {
            WELVEREL_Utils.ToggleAlpha(sliderValueCG, showValue);
        }
        if(enforceStepsForMouse)
        {
            // Snaps to the nearest step; for example, with step 0.1, a value of 0.437 becomes
            // round(4.37) × 0.1 = 0.4.
            currentValue = Mathf.Round(currentValue / sliderStepMultiplier) * sliderStepMultiplier;
        }
        if(notify)
        {
            // The slider's property setter is used here so the slider raises its own change event;
            // the else branch deliberately suppresses it.
            slider.value = currentValue;
        }
        else
        {
            slider.SetValueWithoutNotify(currentValue);
        }
        if ((object)valueText == null)
        {
            return;
        }
        if(customValueFormatFunc != null) 
        {
            WELVEREL_Utils.SetTextIfChanged(valueText, customValueFormatFunc(currentValue));
        }
        else {
        if(showValueOutOfMaxFormat)
        {
            // Two-decimal value and maximum, for example "0.40/1.00".
            WELVEREL_Utils.SetTextIfChanged(valueText, string.Format("{0:f2}/{1:f2}", currentValue, slider.maxValue));
        }
        else if(showValueAsPercentage)
        {
            // Treats the value as a 0–1 fraction, for example 0.4 becomes "40%".
            WELVEREL_Utils.SetTextIfChanged(valueText, string.Format("{0}%", WELVEREL_Utils.RoundToInt( currentValue*100.0f ) ) );
        }
        else
        {
            WELVEREL_Utils.SetTextIfChanged(valueText, string.Format("{0}", currentValue));
        }
        }
    }

    /// <summary>
    /// Set slider value, adjust the slider visuals, and fire the change delegate
    /// </summary>
    /// <param name="value"></param>
    public void Set(float value)
    {
        this.currentValue = value;
        // Listeners are notified before `Refresh`, so with `enforceStepsForMouse` on they receive
        // the value before it is snapped.
        OnChange?.Invoke(currentValue);
        Refresh(true);
    }

    /// <summary>
    /// Set slider value, and adjust the slider visuals,
    /// </summary>
    /// <param name="value"></param>
    public void SetWithoutNotify(float value)
    {
        this.currentValue = value;
        Refresh(false);
    }
    /// <summary>
    /// Called when user directly interacts with the slider to set a new value. Does not call SetWithoutNotify
    /// </summary>
    /// <param name="newValue"></param>
    public void OnValueChange(float newValue)
    {
        this.currentValue = newValue;
        OnChange?.Invoke(currentValue);
        Refresh(false);
    }
    public void StepValue(int stepDirection)
    {
        // Clamped to the slider's limits; for example, with step 0.1 and max 1, a value of 0.95
        // stepped up becomes 1.
        Set(Mathf.Clamp(currentValue + (stepDirection * sliderStepMultiplier), slider.minValue, slider.maxValue));
    }
    public void SetStepMultiplier(float stepMultiplier)
    {
        sliderStepMultiplier = stepMultiplier;
    }
    public void SetCustomValueFormatString(System.Func<float,string> customValueFormatFunc)
    {
        this.customValueFormatFunc = customValueFormatFunc;
    }
}
