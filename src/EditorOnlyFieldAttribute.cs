/*
 * Declares an empty property attribute that carries no data or behavior of its own.
 */
using UnityEngine;

public class EditorOnlyFieldAttribute : PropertyAttribute
{

}
