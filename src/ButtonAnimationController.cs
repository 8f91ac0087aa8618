/*
 * Bobs a RectTransform up and down and pulses a highlight CanvasGroup's alpha. Both use unscaled
 * time, so they keep moving while the time scale is 0. Awake records the resting anchored position
 * that the bounce offsets from, and it hides the highlight.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonAnimationController : MonoBehaviour
{
    [Header("Button Animation")]
    [SerializeField] private bool bounceButton = true;
    [SerializeField] private float bounceHeight = 25f;
    [SerializeField] private float bounceLength = 1.5f;

    [Header("Animated Highlight")]
    [SerializeField] private bool animateHighlight = false;
    [SerializeField] private float highlightSpeed = 3f;
    
    [SerializeField] private RectTransform buttonXFM;
    [SerializeField] private CanvasGroup highlightCG;

    [SerializeField] private AnimationCurve highlightCurve;
    [SerializeField] private AnimationCurve bounceCurve;

    private Vector2 startPosn;

    private float bounceTimer = 0f;
    private float highlightTimer = 0f;

    private void Awake()
    {
        if (highlightCG != null)
        {
            WELVEREL_Utils.ToggleEverything(highlightCG, false);
        }

        // The bounce is always applied relative to this stored position, so moving the button
        // later at runtime is overwritten while bouncing is on.
        startPosn = buttonXFM.anchoredPosition;
    }

    private void Update()
    {
        if (bounceButton)
        {
            bounceTimer += Time.unscaledDeltaTime;
            // The timer wraps at twice bounceLength, and PingPong rises from 0 to 1 over
            // bounceLength and then falls; with length 1.5, a timer of 2.25 gives 1.5 and then
            // 0.5.
            bounceTimer %= (2 * bounceLength);

            // The curve's output is scaled by bounceHeight and added above the start position.
            buttonXFM.anchoredPosition = (startPosn + Vector2.up * bounceHeight * 
                bounceCurve.Evaluate(Mathf.PingPong((bounceTimer / bounceLength), 1f)));
        }
        
        if (highlightCG != null && animateHighlight)
        {
            highlightTimer += Time.unscaledDeltaTime;
            // highlightSpeed is the time in seconds for one rise from 0 to 1, so a larger value
            // pulses more slowly.
            highlightTimer %= (2 * highlightSpeed);
        
            highlightCG.alpha = highlightCurve.Evaluate(Mathf.PingPong((highlightTimer / highlightSpeed), 1f));
        }
    }
}
