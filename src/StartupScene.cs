/*
 * Shows a boot scene while "Main Menu" loads asynchronously, pulsing a throbber until the load
 * finishes. A static hook caps the frame rate before the splash screen appears. Scene activation
 * is held back until loading has reached the point where it waits for activation and the platform
 * layer reports that initialising will not block.
 */
using UnityEngine;
using System.Collections;
using Mirror;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
public class StartupScene : MonoBehaviour
{
    public Transform throbber;

    public Transform gamePreviewDisclaimer;
    float disclaimerShowTime = 1000.0f;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
    protected static void InitAppSettings()
    {
        // NOTE: We want targetFramerate to be limited to 60 fps regardless of project setup.
        Application.targetFrameRate = 60;
    }

    protected void Awake()
    {
        gamePreviewDisclaimer.gameObject.SetActive( false );
    }

    protected void Start()
    {
        StartCoroutine(LoadMenu());
    }

    IEnumerator LoadMenu()
    {
        float startTime = Time.time;
        // Waiting one frame lets the startup scene render before the loading work begins.
        yield return null;

        AsyncOperation op = SceneManager.LoadSceneAsync("Main Menu");
		// With activation off, Unity stops reported progress at 0.9 until activation is allowed,
		// which the check inside the loop relies on.
		op.allowSceneActivation = false;

        Platform.PreInit();

        float throbPhase = 0.0f;
        while (!op.isDone)
        {
            if (throbber != null)
            {
                // The phase advances 0.5 per second, so one pulse lasts two seconds. The delta is
                // capped at 0.1, so a long frame cannot make the throbber jump.
                throbPhase += 0.5f * Mathf.Min(Time.deltaTime, 0.1f);
                if (throbPhase >= 1.0f)
                    throbPhase -= 1.0f;
                // The scale oscillates between 0.97 and 1.03.
                float scale = 1.0f + 0.03f * Mathf.Sin(throbPhase * Mathf.PI * 2.0f);
                throbber.localScale = Vector3.one * scale;
            }

            // A missing platform manager counts as ready, so activation is then gated on load
            // progress alone.
            if (op.progress >= 0.9f && (Platform.mgr == null || !Platform.mgr.InitWouldBlock()))
            {
                op.allowSceneActivation = true;
            }
            yield return null;
        }
    }
}
