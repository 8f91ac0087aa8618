/*
 * Fades a save icon in, holds it and fades it out, animating its sprite frames while it is
 * visible. Show restarts the timeline and keeps it held at full alpha; Hide lets it continue into
 * the fade-out, so the icon stays for at least minimumHoldTime.
 */
using UnityEngine;
using UnityEngine.UI;
using FHG_Utils = RFLib.Utilities;

public class SaveNotification : MonoBehaviour
{
    public float fadeTime = 0.33333334f;
    public float minimumHoldTime = 1f;

    public Sprite[] frames;
    public float frameRate;
    public Image notificationImage;

	public Canvas myCanvas;
    public CanvasGroup canvasGroup;
    public RectTransform topLevelRect;
    

    bool readyToGoAway = true;
    /// <summary>
    /// With the default times, starting at 3 puts the timeline past its end, so the icon starts
    /// invisible.
    /// </summary>
    float fadeIndex = 3f;
    float frameIndex;

	private void Start()
	{
        UIManager.instance.RegisterNonMenuCanvas( myCanvas, topLevelRect, false );
        UIManager.instance.saveNotification = this;
	}

	public void Show()
    {
        readyToGoAway = false;
        fadeIndex = 0f;
        frameIndex = 0f;
    }

    public void Hide()
    {
        readyToGoAway = true;
    }


    // Update is called once per frame
    void Update()
    {
        fadeIndex += Time.unscaledDeltaTime;
        if( readyToGoAway == true )
        {
            // run through the fade out
            fadeIndex = Mathf.Clamp( fadeIndex, 0f, minimumHoldTime + fadeTime * 2f );
        }
        else
        {
            // stop at the end of the hold
            fadeIndex = Mathf.Clamp( fadeIndex, 0f, minimumHoldTime + fadeTime );
        }

        float alphaToSet = 0f;
        // E.g. with fadeTime 0.333 and hold 1, fade-in runs to 0.333 and the hold to 1.333, and at
        // fadeIndex 1.5 the fade-out gives (1.667 - 1.5) / 0.333 = 0.5.
        if( fadeIndex < fadeTime )
        {
            // fade in
            alphaToSet = fadeIndex / fadeTime;
        }
        else if( fadeIndex > minimumHoldTime + fadeTime )
        {
            // fade out
            alphaToSet = ( minimumHoldTime + fadeTime * 2f - fadeIndex ) / fadeTime;
        }
        else
        {
            // hold @ 1
            alphaToSet = 1f;
        }

        // Snapping near-zero alpha to 0 after Hide stops the frame animation below.
        if( readyToGoAway == true && alphaToSet < 0.01f )
            alphaToSet = 0f;

        canvasGroup.alpha = alphaToSet;

        if( canvasGroup.alpha > 0f )
        {
            frameIndex += Time.unscaledDeltaTime * frameRate;
            // Wraps around the frames; e.g. 8 frames at frameRate 12 reach index 12 after one
            // second, which wraps to 4.
            frameIndex %= frames.Length;
            notificationImage.sprite = frames[ FHG_Utils.FloorToInt( frameIndex ) ];
        }
    }
}
