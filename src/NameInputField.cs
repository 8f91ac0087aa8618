/*
 * Wraps a TextMeshPro input field for entering a name. It shows an "n/limit" counter and rejects
 * typed characters beyond characterLimit. While the field has focus, UI and player input are
 * blocked and the counter is shown. Update applies these only on the frame focus changes, and
 * ResetFocus clears them directly when focus is taken away in code.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NameInputField : MonoBehaviour
{
	[SerializeField]
	private TMP_InputField inputField;

	[SerializeField]
	private CanvasGroup characterLimitCG;

	[SerializeField]
	private TextMeshProUGUI characterLimitText;

	[SerializeField]
	private int characterLimit = 40;

	private bool wasFocused;

	public string Name
	{
		get
		{
			return inputField.text;
		}
		set
		{
			inputField.text = value;
		}
	}

	public TMP_InputField Input => inputField;

	private void Start()
	{
		inputField.onValueChanged.AddListener(ValueChangedCallback);
		// Combining keeps any validator already attached. A combined delegate returns the value
		// from the last handler invoked, which is this one.
		inputField.onValidateInput = (TMP_InputField.OnValidateInput)Delegate.Combine(inputField.onValidateInput, new TMP_InputField.OnValidateInput(ValidateInputCallback));
		UpdateCharacterLimit();
	}

	private void Update()
	{
		// Flags and counter visibility change only on focus transitions, not every frame.
		if (inputField.isFocused != wasFocused)
		{
			InputHandler.instance.uiInputBlocked = inputField.isFocused;
			InputHandler.instance.playerInputBlocked = inputField.isFocused;
			WELVEREL_Utils.ToggleAlpha(characterLimitCG, inputField.isFocused);
		}
		wasFocused = inputField.isFocused;
	}

	public void ResetFocus()
	{
		// Releases the blocking flags and hides the counter here, then clears wasFocused so the
		// next Update does not see a change.
		EventSystem.current.SetSelectedGameObject(null);
		if (wasFocused)
		{
			InputHandler.instance.uiInputBlocked = false;
			InputHandler.instance.playerInputBlocked = false;
			WELVEREL_Utils.ToggleAlpha(characterLimitCG, false);
		}
		wasFocused = false;
	}

	private void ValueChangedCallback(string newString)
	{
		UpdateCharacterLimit();
	}

	private char ValidateInputCallback(string text, int charIndex, char addedChar)
	{
		// The check uses the insert position. With a limit of 40, index 39 is accepted and index
		// 40 is rejected. Returning the null character tells the input field to drop the
		// character.
		if (charIndex > characterLimit - 1)
		{
			return '\0';
		}
		return addedChar;
	}

	private void UpdateCharacterLimit()
	{
		// Shows the current length over the limit, for example "12/40".
		characterLimitText.text = $"{inputField.text.Length}/{characterLimit}";
	}
}
