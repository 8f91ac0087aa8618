using TMPro;
using UnityEngine;

/*
	OnScreenKeyboard.cs
	Small wrapper for on-screen keyboard access; on this platform no keyboard is shown.
*/

public class OnScreenKeyboard {
	private static TMP_InputField cachedInputField;
	
	const int MAX_LENGTH = 80;
	static bool showingKeyboard;
	
	/// <summary>
	/// Stores the field but shows nothing; a false return tells the caller to use ordinary input.
	/// </summary>
	public static bool Show(TMP_InputField cachedInputField_) {
		cachedInputField = cachedInputField_;
		return false;
	}

	public void OnKeyboardDismissed(bool result) {
		showingKeyboard = false;
	}
	
	public static bool IsShowing() {
		return showingKeyboard;
	}
	
	public static string GetText() {
		return "";
	}
}
