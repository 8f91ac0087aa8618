/*
 * Copies inspector-set colour, opacity, fade and falloff values into a MaterialPropertyBlock on
 * the assigned renderer when Awake runs, in edit mode as well as play mode. This gives that
 * renderer its own shader values without a separate material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PortalCard : MonoBehaviour
{
    /// <summary>
    /// Sent to the shader as _Opacity; the inspector limits it to the range 0 to 1.
    /// </summary>
    [Range(0f, 1f)]
    [SerializeField]
    private float opacity;
    [ColorUsage(showAlpha: false)]
    [SerializeField]
    private Color nearColor;
    [ColorUsage(showAlpha: false)]
    [SerializeField]
    private Color farColor;
    [SerializeField]
    private float emissionStrength;
    [Space(10f)]
    [SerializeField]
    private float fadeDistance;
    [Space(10f)]
    [Range(0f, 1f)]
    [SerializeField]
    private float UFalloff;
    [Range(0f, 1f)]
    [SerializeField]
    private float VFalloff;
    [Space(10f)]
    [SerializeField]
    private float nearnessFalloffDistance;
    [SerializeField]
    private float nearnessOffset;
    [SerializeField]
    private float grazingAngleFalloff;
    [Space(10f)]
    [SerializeField]
    private Renderer mr;
    /// <summary>
    /// Created in Awake right before SetPropBlock, which depends on it.
    /// </summary>
    private MaterialPropertyBlock propBlock;

    private void Awake()
    {
        propBlock = new MaterialPropertyBlock();
        SetPropBlock();
    }

    private void SetPropBlock()
    {
        // Reading the renderer's current block first keeps any properties already set on it. mr
        // must be assigned in the inspector.
        mr.GetPropertyBlock(propBlock);
        propBlock.SetColor("_NearColor", nearColor);
        propBlock.SetColor("_FarColor", farColor);
        propBlock.SetFloat("_Opacity", opacity);
        propBlock.SetFloat("_FadeDistance", fadeDistance);
        propBlock.SetFloat("_NearnessFalloffDistance", nearnessFalloffDistance);
        propBlock.SetFloat("_NearnessOffset", nearnessOffset);
        propBlock.SetFloat("_GrazingAngleFalloff", grazingAngleFalloff);
        propBlock.SetFloat("_EmissionStrength", emissionStrength);
        propBlock.SetFloat("_UFalloff", UFalloff);
        propBlock.SetFloat("_VFalloff", VFalloff);
        mr.SetPropertyBlock(propBlock);
    }
}
