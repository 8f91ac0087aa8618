/*
 * Hides an object for some build versions. Each time the component is enabled, a coroutine waits
 * for FlowManager.instance, reads its version string and checks it against the experimental and
 * public-test-cave filters. If the check fails, the object is either deactivated or destroyed,
 * depending on the hide setting.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameObjectVisibilityToggler : MonoBehaviour
{
    [Header("Only Show For")]
    [SerializeField] private EExperimentalType m_experimentalType = EExperimentalType.Any;
    [SerializeField] private EPublicTestCaveType m_publicTestCaveType = EPublicTestCaveType.Any;
    [SerializeField] private EHideType m_hideType = EHideType.Destroy;
    private void OnEnable()
    {
        // Runs on every enable, so an object that was deactivated and later re-enabled is checked
        // again.
        StartCoroutine(VisibilityCoroutine());
    }

    private System.Collections.IEnumerator VisibilityCoroutine()
    {
        // Waiting matters because ShouldBeVisible reads FlowManager.instance directly and would
        // fail if it were still null.
        if (FlowManager.instance == null)
            yield return new WaitUntil(() => FlowManager.instance != null);

        if (ShouldBeVisible() == false)
        {
            if (m_hideType == EHideType.Deactivate)
                gameObject.SetActive(false);

            if (m_hideType == EHideType.Destroy)
                Destroy(gameObject);
        }
    }

    /// <summary>
    /// Both filters must pass, and a filter set to Any is skipped; for example, Experimental with a
    /// non-experimental version gives false even when the cave filter is Any.
    /// </summary>
    private bool ShouldBeVisible()
    {
        string version = FlowManager.instance.versionSetting.version;

        bool result = true;

        if (result && m_experimentalType != EExperimentalType.Any)
        {
            bool isExperimentalVersion = BuildVersionSetting.IsVersionExperimental(version);
            // The result is true only when the wanted kind matches the version: Experimental needs
            // an experimental version and NonExperimental needs one that is not.
            result = (m_experimentalType == EExperimentalType.Experimental && isExperimentalVersion != false || m_experimentalType == EExperimentalType.NonExperimental && !isExperimentalVersion);
        }

        if (result && m_publicTestCaveType != EPublicTestCaveType.Any)
        {
            bool isPublicTestCaveVersion = BuildVersionSetting.IsVersionPTC(version);
            result = (m_publicTestCaveType == EPublicTestCaveType.PublicTestCave && isPublicTestCaveVersion != false || m_publicTestCaveType == EPublicTestCaveType.NonPublicTestCave && !isPublicTestCaveVersion);
        }

        return result;
    }

    private enum EExperimentalType { Any, Experimental, NonExperimental }
    private enum EPublicTestCaveType { Any, PublicTestCave, NonPublicTestCave }
    private enum EHideType { Deactivate, Destroy }
}
