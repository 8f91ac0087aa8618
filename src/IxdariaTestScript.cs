using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// A basic test script to see how to hook in to the built-in onscreen keyboard.
/// </summary>
public class IxdariaTestScript : MonoBehaviour
{
    // Component for receiving input.
    [SerializeField]
    private TMP_InputField inputField;

    // Should we automatically select the input field on start/enable?
    [SerializeField]
    bool selectOnEnable;

    /// <summary>
    /// The listener is registered once here, not in OnEnable, so repeated enable cycles never stack
    /// duplicate handlers.
    /// </summary>
    void Awake()
    {
        // Adding a listener to handle select events.
        inputField.onSelect.AddListener(OnSelection);
    }

    // Start is called before the first frame update
    void Start()
    {
        // Calls OnEnable again so the field is activated after every Awake has run; the first
        // OnEnable fires before Start.
        OnEnable();
    }

    private void OnEnable()
    {
        if (selectOnEnable) inputField.ActivateInputField();
    }

    // example code for handling onscreen keyboard
    public void OnSelection(string a)
    {
        StartCoroutine(GetInputFromOnscreenKeyboard());
    }

    /// <summary>
    /// Copies the keyboard's text into the field once per frame until the keyboard closes. Nothing
    /// is copied if Show returns false.
    /// </summary>
    public IEnumerator GetInputFromOnscreenKeyboard()
    {
        if (OnScreenKeyboard.Show(inputField))
        {
            while (OnScreenKeyboard.IsShowing())
            {
                inputField.text = OnScreenKeyboard.GetText();
                yield return null;
            }
        }
    }
}
