/*
 * Plays and stops a tier-unlock celebration. PlayCelebration fills a title and a new-tech line,
 * each with a matching drop shadow, from two translated strings, fires the animator's Play trigger
 * and starts the particle effect, and Stop reverses both.
 */
using TMPro;
using UnityEngine;

public class ProductionTerminalCelebration : MonoBehaviour
{
    private const string TIER_UNLOCK_LOC_HASH = "BEF50C79BB3A031343EAD88C8C0FFB280BD7B5D8BBFF6C81638ACE758A1871AE";

    private const string NEW_TECH_LOC_HASH = "A28426F56582551A3A600DF9CF6E802B21752D890479AE1FFA903EB40F489D3D";

    [SerializeField]
    private TextMesh mainTitle;

    [SerializeField]
    private TextMesh mainTitleDropshadow;

    [Space(10f)]
    [SerializeField]
    private TextMesh newTech;

    [SerializeField]
    private TextMesh newTechDropShadow;

    [Space(10f)]
    [SerializeField]
    private ParticleSystem celebrationVFX;

    [Space(10f)]
    [SerializeField]
    private Animator textAnimator;

    /// <summary>
    /// The context menu entry lets this run from the component's inspector.
    /// </summary>
    [ContextMenu("Test Production Terminal Celebration")]
    public void PlayCelebration()
    {
        string text = LocsUtility.TranslateStringFromHash(TIER_UNLOCK_LOC_HASH, null, null);
        string str = LocsUtility.TranslateStringFromHash(NEW_TECH_LOC_HASH, null, null);
        mainTitle.text = text;
        mainTitleDropshadow.text = text;
        newTech.text = str;
        newTechDropShadow.text = str;
        // The opposite trigger is reset first so a Stop still pending from earlier cannot override
        // this Play.
        textAnimator.ResetTrigger("Stop");
        textAnimator.SetTrigger("Play");
        celebrationVFX.Play();
    }

    public void Stop()
    {
        // Stopping with children and StopEmittingAndClear also removes particles already on screen
        // instead of letting them fade out.
        textAnimator.ResetTrigger("Play");
        textAnimator.SetTrigger("Stop");
        celebrationVFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
}
