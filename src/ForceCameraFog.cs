/*
 * Forces this camera's fog on or off only while it renders, restoring the global fog setting
 * afterwards, in play mode and in the editor.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class ForceCameraFog : MonoBehaviour
{
    [SerializeField] 
    bool enableFog = true;

    bool previousFogState;

    private void OnPreRender()
    {
        previousFogState = RenderSettings.fog;
        RenderSettings.fog = enableFog;
    }

    private void OnPostRender()
    {
        RenderSettings.fog = previousFogState;
    }
}
