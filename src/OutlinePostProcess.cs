using UnityEngine;

[RequireComponent(typeof(Camera))]
public class OutlinePostProcess : MonoBehaviour
{
    [SerializeField] private Shader postProcessShader;
    [Range(0, 10)] [SerializeField] private float intensity = 2;

    public OutlinePrePass prePass;
    private Material postProcessMaterial;

    // I decided to add things as outlinedInstance as they're unlocked - less complicated, more descriptive
    // Downside is that OutlineableTarget may be destroyed while OutlinedOutlinePostProcess uses IStreamedMachineInstance reference
    private IStreamedMachineInstance _outlinedInstance;
    
    public void SetTargetOutlineable(IStreamedMachineInstance target, bool set, bool overrideToEnabled = false)
    {
        if (set)
        {
            _outlinedInstance = target;
        }
        else
        {
            // Clearing only takes effect when the target matches the current one, so another
            // caller cannot clear an outline it did not set.
            if (!set && _outlinedInstance == target)
            {
                _outlinedInstance = null;
            }
        }

        // The post effect and the prepass camera are switched on and off together, so the blur
        // only costs while something is outlined or forced on.
        enabled = overrideToEnabled || (_outlinedInstance != null);
        prePass.enabled = enabled;
        prePass.cam.enabled = enabled;
    }

    public void SetTargetOutlineable(bool overrideToEnabled)
    {
        enabled = overrideToEnabled || (_outlinedInstance != null);
        prePass.enabled = enabled;
        prePass.cam.enabled = enabled;
    }

    protected void Start()
    {
        postProcessMaterial = new Material(postProcessShader);
        // Starts disabled until SetTargetOutlineable enables it.
        enabled = false;
        //outline prepass will start on it's own if there is something to outline
    }

    protected void Update()
    {
        if (_outlinedInstance != null)
        {
            _outlinedInstance.RenderOutline();
        }
    }

    protected void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        postProcessMaterial.SetFloat(ShaderIDManager.Intensity, intensity);
        Graphics.Blit(src, dst, postProcessMaterial, 0);
    }
}
