/*
 * Cycles full-screen backdrop sprites and crossfades between them, starting at a random index.
 * After each image's hold time, the outgoing sprite goes on a back image that fades out while the
 * next sprite fades in on a front image. Each cycle then starts a fresh coroutine instead of
 * looping.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BackdropSlideshow : MonoBehaviour
{
    [Space(10)]
    [SerializeField]
    private float imageDuration = 120f;
    [SerializeField]
    private float crossfadeDuration = 1f;

    [SerializeField]
    private Image currentImage;
    [SerializeField]
    private CanvasGroup currentImageCG;

    [Space(10)]
    [SerializeField]
    private Image previousImage;
    [SerializeField]
    private CanvasGroup previousImageCG;

    [SerializeField]
    private AnimationCurve fadeInOutCurve;

    [SerializeField]
    private Sprite[] backdropImages;
    private int currentImageIndex;
    
    private bool displayingFirstImage = true;

    void Start()
    {
        // The integer overload excludes the upper bound, so the result is a valid index from 0 to
        // Length - 1.
        currentImageIndex = Random.Range(0, backdropImages.Length);

        // With one image (or none) there is nothing to cycle, so no coroutine starts.
        if (backdropImages.Length > 1)
        {
            StartCoroutine(Slideshow());
        }
    }

    IEnumerator Slideshow()
    {
        // Realtime waits ignore Time.timeScale. The fades below measure scaled Time.time instead.
        yield return new WaitForSecondsRealtime(imageDuration);

        if (displayingFirstImage)
        {
            // On the first cycle the outgoing sprite comes from element 0, not from the random
            // start index.
            previousImage.sprite = backdropImages[0];
            displayingFirstImage = false;
        }
        else
        {
            previousImage.sprite = backdropImages[currentImageIndex];
        }

        currentImageIndex++;
        // Wraps around; with 3 images, index 2 advances to 3 and resets to 0.
        if (currentImageIndex >= backdropImages.Length)
        {
            currentImageIndex = 0;
        }

        currentImage.sprite = backdropImages[currentImageIndex];

        StartCoroutine(Fadeout(previousImageCG));
        StartCoroutine(Fadein(currentImageCG));
        // Waits for the crossfade to finish before the next cycle, so the two fades never overlap.
        yield return new WaitForSecondsRealtime(crossfadeDuration);
        StartCoroutine(Slideshow());
    }

    IEnumerator Fadeout(CanvasGroup cg)
    {
        float startTime = Time.time;
        float timeElapsed = 0;
        cg.alpha = 1f;
        while(timeElapsed < crossfadeDuration)
        {
            timeElapsed = Time.time - startTime;

            // The final frame can overshoot crossfadeDuration and give a curve input above 1, so
            // the clamp keeps alpha within 0 to 1.
            cg.alpha = 1f - Mathf.Clamp01(fadeInOutCurve.Evaluate(timeElapsed / crossfadeDuration));
            yield return null;
        }
    }

    IEnumerator Fadein(CanvasGroup cg)
    {
        float startTime = Time.time;
        float timeElapsed = 0;
        cg.alpha = 0f;
        while (timeElapsed < crossfadeDuration)
        {
            timeElapsed = Time.time - startTime;

            cg.alpha = Mathf.Clamp01(fadeInOutCurve.Evaluate(timeElapsed / crossfadeDuration));
            yield return null;
        }
    }
}
