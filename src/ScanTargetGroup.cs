/*
 * Design-side asset whose private notes text is never read by code here.
 */
using UnityEngine;

[CreateAssetMenu (menuName = "Defines/Scannable Group")]
public class ScanTargetGroup : ScriptableObject {

	[SerializeField, TextArea (6, 50), Tooltip ("Not used in-game - add design-relevant information in editor")]
	private string _info = "";

}
