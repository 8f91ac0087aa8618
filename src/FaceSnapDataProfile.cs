/*
 * Asset holding an array of face-snapping rule sets for the building tools.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Tools/Face Snap Data Profile", fileName = "NewFaceSnapDataProfile")]
public class FaceSnapDataProfile : ScriptableObject
{
    #region Variables

    public FaceSnapRuleSet[] SnapRules;

    #endregion
}
