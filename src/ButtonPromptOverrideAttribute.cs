/*
 * Declares an empty property attribute that can mark serialized fields.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;

public class ButtonPromptOverrideAttribute : PropertyAttribute
{
    
}
