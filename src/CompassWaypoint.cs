/*
 * Places one waypoint marker on the compass strip, with two copies offset one full turn to either
 * side. All three show the same label and the current distance to the player. Each one fades by
 * how close its own x position is to the edge of the waypoint container.
 */
using UnityEngine;
using UnityEngine.UI;

public class CompassWaypoint : MonoBehaviour
{
    public string waypointName;

    public WaypointUI mainElement;
    public WaypointUI leftClone;
    public WaypointUI rightClone;

    public RectTransform rectTransform;

    public bool hasDuration;
    public float duration;
    public float timeElapsed;
    public Vector3 position;
    public Vector3 direction { get { return (position - Player.instance.transform.position).normalized; } }

    public void Init(Vector3 position, string waypointName, Sprite sprite = null, bool hasDuration = false, float duration = 0)
    {
        this.waypointName = waypointName;
        this.position     = position;

        gameObject.SetActive(true);

        this.hasDuration = hasDuration;
        this.duration    = duration;

        // Each copy sits 360 times degreesToDistance from the main element, so its on-screen x is
        // the marker's x plus or minus one full turn of compass width.
        leftClone.rectTransform.anchoredPosition  = Vector2.left  * UIManager.instance.compassUI.degreesToDistance * 360.0f;
        rightClone.rectTransform.anchoredPosition = Vector2.right * UIManager.instance.compassUI.degreesToDistance * 360.0f;

        mainElement.Set(waypointName, sprite);
        leftClone.Set(waypointName, sprite);
        rightClone.Set(waypointName, sprite);
    }
    protected void Update()
    {
        if (FlowManager.isTransitioning) { return; }

        float distance = Mathf.Sqrt(WELVEREL_Utils.SqrDistanceNoY(Player.instance.transform.position, position));

        mainElement.UpdateDistance(distance);
        leftClone.UpdateDistance(distance);
        rightClone.UpdateDistance(distance);

        float xPos = rectTransform.anchoredPosition.x;

        WELVEREL_Utils.TryChangeAlpha(mainElement.canvasGroup, GetAlpha(xPos));
        WELVEREL_Utils.TryChangeAlpha(leftClone.canvasGroup,   GetAlpha(xPos + leftClone.rectTransform.anchoredPosition.x));
        WELVEREL_Utils.TryChangeAlpha(rightClone.canvasGroup,  GetAlpha(xPos + rightClone.rectTransform.anchoredPosition.x));
    }
    /// <summary>
    /// Alpha falls linearly to zero over the last half of waypointFadeoffDistance before the
    /// container's half-width. Example: with width 400 and fade-off 50, an x of 180 gives (200 -
    /// 180) / 50 * 2 = 0.8, an x of 190 gives 0.4, and any x from 175 inward clamps to 1.
    /// </summary>
    private float GetAlpha(float xPos)
    {
        return Mathf.Clamp01((UIManager.instance.compassUI.waypointContainerTransform.sizeDelta.x / 2.0f - WELVEREL_Utils.Abs(xPos)) / UIManager.instance.compassUI.waypointFadeoffDistance * 2.0f);
    }
}
