/*
 * Base for build visuals: callers set up once with renderers, then feed raw progress each update,
 * and particles switch off whenever the component is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using static WELVEREL_Utils;
using static AudioManager;

public abstract class BuildEffect : MonoBehaviour
{
    public abstract void SetupEffect(List<Renderer> renderers, bool isErasing, BuilderInfo info);
    public abstract void UpdateEffect(float uncurvedProgress, List<Renderer> renderers, BuilderInfo info);
    public abstract void DisableAllParticles();
    
    protected virtual void OnDisable()
    {
        DisableAllParticles();
    }
}
