/*
 * Base for every inspector panel: each subclass supplies its own size, and all of them share a
 * serialized CanvasGroup whose alpha SetAlpha sets, with a default of 0 that hides the panel.
 */
using UnityEngine;

public abstract class InspectorItem : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup;
    public CanvasGroup canvasGroup
    {
        get { return _canvasGroup; }
    }
    public abstract Vector2 inspectorSize { get; }
    public virtual void SetAlpha(float amt = 0.0f)
    {
        _canvasGroup.alpha = amt;
    }
}
