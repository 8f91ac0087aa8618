/*
 * Keeps a boolean toggle state and shows or hides the `active` object to match it. `Set` fires
 * `OnToggle` before refreshing, while `SetWithoutNotify` only refreshes, for loading saved values
 * without triggering listeners.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
public class ToggleUI : MonoBehaviour
{
    public Button toggle;
    public bool IsOn => currentState;
    [SerializeField]
    private GameObject active;
    /// <summary>
    /// Starts false until `Set` or `SetWithoutNotify` is called.
    /// </summary>
    private bool currentState;
    public Action<bool> OnToggle;

    public void Toggle()
    {
        Set(!currentState);
    }
    public void Refresh()
    {
        if(active != null)
        {
            WELVEREL_Utils.ToggleActive(active, currentState);
        }
    }
    public void Set(bool state)
    {
        currentState = state;
        OnToggle?.Invoke(currentState);
        Refresh();
    }
    public void SetWithoutNotify(bool state)
    {
        currentState = state;
        Refresh();
    }
}
