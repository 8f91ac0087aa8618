/*
 * Shows a fill amount by stretching a RectTransform's anchors along one axis while the other axis
 * spans the whole parent. Setting fillAmount clamps it to 0..1 and updates the anchors only when
 * the value actually changes.
 */
using UnityEngine;

namespace Techtonica.UI
{
  [ExecuteAlways]
  public class UITransformFiller : MonoBehaviour
  {
    private enum EFillMethod { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

    [Tooltip("Fill direction - this will affect the rect transform's Anchors")]
    [SerializeField]
    private EFillMethod _fillMethod;
    [Tooltip("How much to fill by - between 0 and 1")]
    [Range(0f, 1f)]
    [SerializeField]
    private float _fillAmount;

    public float fillAmount
    {
      get { return _fillAmount; }
      set
      {
        var clampedValue = Mathf.Clamp01(value);
        // Approximately skips reapplying the anchors for tiny float differences.
        if (!Mathf.Approximately(_fillAmount, clampedValue))
        {
          _fillAmount = clampedValue;
          RefreshVisuals();
        }
      }
    }

    private void RefreshVisuals()
    {
      var rTransform = (RectTransform)transform;
      // For example, RightToLeft at 0.3 gives x anchors 0.7 to 1 and y anchors 0 to 1, so the rect
      // covers the right 30% of its parent.
      var anchorMinX =
        _fillMethod == EFillMethod.LeftToRight ? 0f :
        _fillMethod == EFillMethod.RightToLeft ? 1f - _fillAmount :
        0f;
      var anchorMaxX =
        _fillMethod == EFillMethod.LeftToRight ? _fillAmount :
        _fillMethod == EFillMethod.RightToLeft ? 1f :
        1f;
      var anchorMinY =
        _fillMethod == EFillMethod.BottomToTop ? 0f :
        _fillMethod == EFillMethod.TopToBottom ? 1f - _fillAmount :
        0f;
      var anchorMaxY =
        _fillMethod == EFillMethod.BottomToTop ? _fillAmount :
        _fillMethod == EFillMethod.TopToBottom ? 1f :
        1f;
      rTransform.anchorMin = new Vector2(anchorMinX, anchorMinY);
      rTransform.anchorMax = new Vector2(anchorMaxX, anchorMaxY);
    }
  }
}
