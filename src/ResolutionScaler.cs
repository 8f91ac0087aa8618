/*
 * Renders the rigged cameras into an offscreen texture sized to a fraction of the screen and
 * copies it to the screen through this object's camera. That camera is enabled only while cameras
 * are rigged. A settings callback picks the scale, and Update rebuilds the texture when the screen
 * or scale no longer match its size.
 */
using UnityEngine;

public class ResolutionScaler : MonoBehaviour
{
    public float scale = 1f;
    public Camera[] riggedCameras = new Camera[0];
    private RenderTexture targetTexture;
    private Camera myCam;

    float nextAllowedUpdateTime;

    private void Awake()
    {
        targetTexture = new RenderTexture( Screen.width, Screen.height, 24);
        myCam = GetComponent<Camera>();
        myCam.enabled = false;
    }
    private void Start()
    {
        SettingsMenu.RegisterCallbackOnSettingChanged( SettingsOptions.ResolutionScale, OnResolutionScaleChanged);
        nextAllowedUpdateTime = Time.time;
    }

    private void OnDestroy() {
        SettingsMenu.UnregisterCallbackOnSettingChanged(SettingsOptions.ResolutionScale, OnResolutionScaleChanged);
    }

    private void OnResolutionScaleChanged() {
        float curValue = SettingsMenu.GetFloatSettingValue(SettingsOptions.ResolutionScale);
        // Values just under 1 count as full size and stop offscreen rendering; lower values are
        // clamped, e.g. 0.1 becomes 0.25.
        if (curValue > 0.995f) {
            this.scale = 1f;
            UnrigCameras();
        } else {
            this.scale = Mathf.Clamp(curValue, 0.25f, 1f);
            RigCameras();
        }
    }

    public void RigCameras() {
        myCam.enabled = true;
        foreach (Camera cam in riggedCameras) {
            cam.targetTexture = targetTexture;
        }
    }

    public void UnrigCameras() {
        foreach (Camera cam in riggedCameras) {
            cam.targetTexture = null;
        }
        myCam.enabled = false;
    }

    private void Update()
    {
        // At scale 0.5 on a 1920x1080 screen this gives 960x540.
        int desiredWidth = (int)((Screen.width  * this.scale));
        int desiredHeight = (int)((Screen.height * this.scale));

        if (myCam.enabled && Time.time >= nextAllowedUpdateTime) {
            if ((targetTexture.width != desiredWidth || targetTexture.height != desiredHeight)) {                
                // Cameras are unrigged first so none still target the texture being cleared and
                // replaced.
                UnrigCameras();
                WELVEREL_Utils.ClearRenderTexture(targetTexture);
                targetTexture = new RenderTexture( desiredWidth, desiredHeight, 24);
                RigCameras();
                // Limits texture rebuilds to one every half second while the size keeps changing.
                nextAllowedUpdateTime = Time.time + 0.5f;
            }
        }
    }

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        // Stretches the smaller rendered texture to fill the destination.
        Graphics.Blit(this.targetTexture, dest);
    }
}
