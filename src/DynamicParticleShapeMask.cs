/*
 * Renders a camera into a 128x128 render texture and, every frame, copies it into a readable
 * texture that becomes the shape-module texture of each listed particle system, so emission
 * follows what the camera sees.
 */
using UnityEngine;

[ExecuteAlways]
public class DynamicParticleShapeMask : MonoBehaviour
{
    public ParticleSystem[] particleSystems;
    public Camera cam;

    RenderTexture rt;
    Texture2D tex;

    int width;
    int height;

    public void OnEnable()
    {
        // Releases the previous textures first, detaching the camera, so re-enabling does not
        // leave the old GPU resources alive.
        if (rt != null)
        {
            cam.targetTexture = null;
            DestroyImmediate(rt);
        }
        if (tex != null)
        {
            DestroyImmediate(tex);
        }

        width = 128;
        height = 128;

        rt = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, 0);
        cam.targetTexture = rt;

        tex = new Texture2D(width, height, TextureFormat.ARGB32, false);
    }

    // Update is called once per frame
    public void Update()
    {
        // ReadPixels copies from whichever render texture is active, so rt must be active before
        // the read; Apply then uploads the copied pixels.
        RenderTexture.active = rt;
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();
        RenderTexture.active = null; // added to avoid errors 

        foreach(ParticleSystem s in particleSystems)
        {
            ParticleSystem.ShapeModule sm = s.shape;
            sm.texture = tex;
        }
    }
}
