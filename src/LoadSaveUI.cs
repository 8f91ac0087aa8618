/*
 * Scrolls a vertical list smoothly so that a given row comes into view. ScrollLerp checks whether
 * the row's bottom edge, padded by about 30 units, falls below the viewport, or whether its padded
 * top edge rises above it. In either case it turns the row's position inside the content into a
 * normalised scrollbar target. ScrollLerpTo then moves the scrollbar part of the way there, so
 * both must be called every frame until the row settles.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadSaveUI : MonoBehaviour
{
    public static void ScrollLerpTo(Scrollbar scrollbar, float scrollSpeed, float target)
    {
        // Uses unscaled time so scrolling works while paused; Mathf.Lerp clamps its factor to 1,
        // so a large speed or a long frame snaps straight to the target.
        scrollbar.value = Mathf.Lerp(scrollbar.value, target, scrollSpeed * Time.unscaledDeltaTime);
    }

    public static void ScrollLerp(RectTransform xfm, RectTransform viewportBounds, RectTransform contentBounds, Scrollbar scrollbar, float scrollSpeed)
    {
        var localXY = viewportBounds.InverseTransformPoint(xfm.TransformPoint(Vector2.up * (xfm.rect.yMin - 29.99f)));

        // Row runs off the bottom. Example: content 1000, viewport 400, range 600, row bottom at
        // content y -700 gives offset |-730| - 400 = 330 and target (600 - 330) / 600 = 0.45.
        if (viewportBounds.rect.yMin > localXY.y)
        {
            // The scrollable range is clamped to at least 0.001 so that content shorter than the
            // viewport does not divide by zero.
            float locXYMagnitude = Mathf.Clamp(contentBounds.rect.height - viewportBounds.rect.height, 0.001f, float.MaxValue);
            float locXYOffset = Mathf.Abs(contentBounds.InverseTransformPoint(xfm.TransformPoint(Vector2.up * xfm.rect.yMin)).y - 30) - viewportBounds.rect.height;

            ScrollLerpTo(scrollbar, scrollSpeed, (locXYMagnitude - locXYOffset) / locXYMagnitude);
        }
        else
        {
            localXY = viewportBounds.InverseTransformPoint(xfm.TransformPoint(Vector2.up * (xfm.rect.yMax + 29.99f)));
            if (viewportBounds.rect.yMax < localXY.y)
            {
                // This range is clamped to at least 0.001 as well, so content no taller than the
                // viewport keeps the division finite.
                float locXYMagnitude = Mathf.Clamp(contentBounds.rect.height - viewportBounds.rect.height, 0.001f, float.MaxValue);
                // Row runs off the top: the offset is the distance from the content top to the
                // row's top edge plus the 30-unit margin.
                float locXYOffset = Mathf.Abs(contentBounds.InverseTransformPoint(xfm.TransformPoint(Vector2.up * xfm.rect.yMax)).y + 30);

                ScrollLerpTo(scrollbar, scrollSpeed, (locXYMagnitude - locXYOffset) / locXYMagnitude);
            }
        }
    }
}
