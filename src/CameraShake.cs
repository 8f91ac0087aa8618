/*
 * Shakes this transform's local position around the position recorded at Start, using a coroutine
 * that Shake starts after stopping any running one. Each of numShakes passes eases with smoothstep
 * out to an offset, random or exact, that shrinks with the pass index, and then back. With
 * kick-back, the first pass overshoots to the mirrored offset before it returns. The static
 * instance refers to whichever component woke last.
 */
using System;
using System.Collections;
using UnityEngine;

[Obsolete("Use the PerlinScreenShake class instead", false)]
public class CameraShake : MonoBehaviour
{
    public static CameraShake instance;

    public bool isShaking => _isShaking;

    Vector3 originalPos;

    bool _isShaking;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        originalPos = transform.localPosition;
    }

    public void Shake(Vector3 amount, float duration, int numShakes, bool useExactAmount = false, bool useKickBack = true, float kickBackRatio = 0.5f)
    {
        StopAllCoroutines();
        StartCoroutine(ShakeCoroutine(amount, duration, numShakes, useExactAmount, useKickBack, Mathf.Clamp01(kickBackRatio)));
    }

    IEnumerator ShakeCoroutine(Vector3 amount, float duration, int numShakes, bool useExactAmount, bool useKickBack, float kickBackRatio)
    {
        _isShaking = true;

        // Example: a duration of 1 with 4 shakes gives each pass 0.25 seconds.
        var shakeDuration = (duration / numShakes);

        for (var i = 0; i < numShakes; i++)
        {
            var startTime = Time.time;
            // The falloff factor (1 - i/numShakes) makes the offsets 1, 0.75, 0.5 and 0.25 times
            // amount * 0.03 when numShakes is 4.
            var shakeAmount = Vector3.Scale(useExactAmount ? Vector3.one : UnityEngine.Random.insideUnitSphere, amount * 0.03f * (1 - (i / (float)numShakes)));
            var firstPoint = originalPos + shakeAmount;
            var secondPoint = originalPos - shakeAmount;
            // The kick-back pass spends kickBackRatio of its slot moving out, and every other pass
            // spends a quarter of its slot.
            var animDuration = useKickBack && i == 0 ? shakeDuration * kickBackRatio : shakeDuration * 0.25f;          
            while (WELVEREL_Utils.TimeElapsed(startTime, animDuration) < 1)
            {
                transform.localPosition = Vector3.Lerp(originalPos, firstPoint, Mathf.SmoothStep(0, 1, WELVEREL_Utils.TimeElapsed(startTime, animDuration)));
                yield return null;
            }
            if (useKickBack && i == 0)
            {
                startTime = Time.time;
                animDuration = shakeDuration * 0.5f;
                while (WELVEREL_Utils.TimeElapsed(startTime, animDuration) < 1)
                {
                    transform.localPosition = Vector3.Lerp(firstPoint, secondPoint, Mathf.SmoothStep(0, 1, WELVEREL_Utils.TimeElapsed(startTime, animDuration)));
                    yield return null;
                }
                startTime = Time.time;
                animDuration = shakeDuration * 0.25f;
                while (WELVEREL_Utils.TimeElapsed(startTime, animDuration) < 1)
                {
                    transform.localPosition = Vector3.Lerp(secondPoint, originalPos, Mathf.SmoothStep(0, 1, WELVEREL_Utils.TimeElapsed(startTime, animDuration)));
                    yield return null;
                }
            }
            else
            {
                startTime = Time.time;
                // Ordinary passes return over (1 - kickBackRatio) of the slot, so with the default
                // 0.5 a pass takes three quarters of its slot.
                animDuration = shakeDuration * (1 - kickBackRatio);
                while (WELVEREL_Utils.TimeElapsed(startTime, animDuration) < 1)
                {
                    transform.localPosition = Vector3.Lerp(firstPoint, originalPos, Mathf.SmoothStep(0, 1, WELVEREL_Utils.TimeElapsed(startTime, animDuration)));
                    yield return null;
                }
            }
        }

        // Puts the transform back at the exact start position once every pass has finished.
        transform.localPosition = originalPos;
        _isShaking = false;
    }
}
