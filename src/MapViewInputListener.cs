/*
 * Forwards pointer down and pointer up on this UI element to the player's map camera controller,
 * ignoring the event data.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MapViewInputListener : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        Player.instance.mapCam.OnPointerDown();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Player.instance.mapCam.OnPointerUp();
    }
}
