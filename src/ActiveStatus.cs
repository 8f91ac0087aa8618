/*
 * Shows one of two canvas groups and hides the other, depending on the active flag.
 */
using UnityEngine;

public class ActiveStatus : MonoBehaviour
{
    [SerializeField]
    CanvasGroup activeCG;
    [SerializeField]
    CanvasGroup inactiveCG;

    public void SetActive(bool isActive)
    {
        WELVEREL_Utils.ToggleAlpha(activeCG, isActive);
        WELVEREL_Utils.ToggleAlpha(inactiveCG, !isActive);
    }
}
