/*
 * Relays Unity pointer events on a UI element to optional callbacks supplied through SetCallbacks.
 * A click is routed to the left-click or right-click callback according to the button; other
 * buttons do nothing. Enter, exit and click handlers are virtual, so subclasses can extend them,
 * while down and up are not. Any callback left unset is simply skipped.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseInteraction : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    protected Action mouseEnterCallback = null;
    protected Action mouseExitCallback = null;
    protected Action mouseLeftClickCallback = null;
    protected Action mouseRightClickCallback = null;
    protected Action mouseDownCallback = null;
    protected Action mouseUpCallback = null;

    /// <summary>
    /// Every call replaces all six callbacks. Any argument left out becomes null and clears that
    /// callback.
    /// </summary>
    public void SetCallbacks(Action mouseEnterCB = null, Action mouseExitCB = null, Action mouseLeftClickCB = null, Action mouseRightClickCB = null, Action mouseDownCB = null, Action mouseUpCB = null)
    {
        mouseEnterCallback = mouseEnterCB;
        mouseExitCallback = mouseExitCB;
        mouseLeftClickCallback = mouseLeftClickCB;
        mouseRightClickCallback = mouseRightClickCB;
        mouseDownCallback = mouseDownCB;
        mouseUpCallback = mouseUpCB;
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        mouseEnterCallback?.Invoke();
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        mouseExitCallback?.Invoke();
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        // Only left and right clicks are routed; a middle click triggers nothing.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            mouseLeftClickCallback?.Invoke();
        }
        else if (eventData.button == PointerEventData.InputButton.Right)
        {
            mouseRightClickCallback?.Invoke();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        mouseDownCallback?.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        mouseUpCallback?.Invoke();
    }
}
