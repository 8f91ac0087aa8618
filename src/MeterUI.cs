/*
 * Drives a fill-bar meter. UpdateBar sets the fill amount and, while the fill is below the danger
 * threshold, tints the bar from a looping gradient. The onStartFlashing delegate fires once when
 * the bar enters danger, and the bar colour is reset when it leaves. FlashBar runs a separate
 * coroutine that plays a one-shot colour transition and then restores the base colour. Both paths
 * write the same bar colour, so whichever runs last in a frame sets it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MeterUI : MonoBehaviour
{
    [SerializeField] private Image fillBar = null;
    [SerializeField] private Color barColor;
    [SerializeField, Range(0f, 1f)] private float dangerFlashThreshold = 0.25f;
    [SerializeField] private Gradient flashTransition = null;
    [SerializeField] private Gradient dangerFlashGradient = null;
    [SerializeField] private float dangerFlashDuration;

    public OnStartFlashing onStartFlashing;

    private bool flashingDanger = false;
    private float dangerStartTime = 0f;

    public bool inDanger
    {
        get
        {
            // This reads the bar's current fillAmount, not a stored value, so it agrees with the
            // last UpdateBar call. An amount exactly at the threshold does not count as danger.
            return fillBar.fillAmount < dangerFlashThreshold;
        }
    }

    public void UpdateBar(float newAmount)
    {
        fillBar.fillAmount = newAmount;

        if (newAmount < dangerFlashThreshold)
        {
            if (!flashingDanger)
            {
                // The flag and start time are set only on entry, so the delegate fires once per
                // danger period and the gradient cycle starts from that moment.
                flashingDanger = true;
                dangerStartTime = Time.time;
                if (onStartFlashing != null)
                    onStartFlashing();
            }
            // The modulo wraps the elapsed fraction, so the gradient repeats once every flash
            // cycle instead of sticking at its end.
            fillBar.color = dangerFlashGradient.Evaluate((WELVEREL_Utils.TimeElapsed(dangerStartTime, dangerFlashDuration) + 0f) % 1f);
        }
        else if (flashingDanger)
        {
            // The base colour is restored only on the frame the bar leaves danger, which leaves
            // any colour set by FlashBar alone while the bar is safe.
            flashingDanger = false;
            fillBar.color = barColor;
        }
    }

    public void FlashBar(float duration)
    {
        // The flash is skipped while the object is inactive in the hierarchy, because coroutines
        // cannot be started on an inactive object.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(FlashBarCoroutine(duration));
        }
    }

    private IEnumerator FlashBarCoroutine(float duration)
    {
        float startTime = Time.time;
        // The loop samples the transition gradient each frame until the elapsed fraction reaches
        // 1.
        while (WELVEREL_Utils.TimeElapsed(startTime, duration) < 1f)
        {
            Color newColor = flashTransition.Evaluate(WELVEREL_Utils.TimeElapsed(startTime, duration));
            fillBar.color = newColor;
            yield return null;
        }

        // Once the transition finishes, the bar returns to barColor, even if it is currently in
        // danger. The next UpdateBar in danger re-tints it.
        fillBar.color = barColor;
        yield break;
    }

    public delegate void OnStartFlashing();
}
