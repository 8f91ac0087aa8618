/*
 * Groups four hotkey buttons by direction and routes selection, assignment and refresh calls to
 * the matching button. All four start empty in Start.
 */
using UnityEngine;

public class HotkeyPadUI : MonoBehaviour
{
    [SerializeField]
    private HotkeyButtonUI up;
    [SerializeField]
    private HotkeyButtonUI left;
    [SerializeField]
    private HotkeyButtonUI right;
    [SerializeField]
    private HotkeyButtonUI down;

    private void Start(){
        up.Set(null);
        left.Set(null);
        right.Set(null);
        down.Set(null);
    }

    /// <summary>
    /// Every button is unhighlighted first, so at most one ends up lit. A direction outside the
    /// four cases leaves none highlighted.
    /// </summary>
    public void Select(Direction_4Way direction)
    {
        up.Unhighlight();
        left.Unhighlight();
        right.Unhighlight();
        down.Unhighlight();
        switch (direction)
        {
            case Direction_4Way.Up:
                up.Highlight();
                break;
            case Direction_4Way.Left:
                left.Highlight();
                break;
            case Direction_4Way.Right:
                right.Highlight();
                break;
            case Direction_4Way.Down:
                down.Highlight();
                break;
        }
    }

    /// <summary>
    /// Assigning a resource also clears that button's highlight through HotkeyButtonUI.Set, so
    /// Select must be called again to restore it.
    /// </summary>
    public void Set(Direction_4Way direction, ResourceInfo info)
    {
        switch (direction)
        {
            case Direction_4Way.Up:
                up.Set(info);
                break;
            case Direction_4Way.Left:
                left.Set(info);
                break;
            case Direction_4Way.Right:
                right.Set(info);
                break;
            case Direction_4Way.Down:
                down.Set(info);
                break;
        }
    }

    public void Refresh()
    {
        up.Refresh();
        left.Refresh();
        right.Refresh();
        down.Refresh();
    }
}
