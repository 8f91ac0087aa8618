using System.Collections;
using System.Collections.Generic;
using static WELVEREL_Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class MachineDamageUI : MonoBehaviour
{
  [SerializeField] private float animTime = 0.3f;
  [SerializeField] private RectTransform pipXFM;
  [SerializeField] private AnimationCurve pipAnimCurve;

  [SerializeField] private float pipDelay;

  [SerializeField] private TextMeshProUGUI machineDamagedText;

  private float xMovement;

  private Vector2 targetPosn;

  // Whether the pip was shown last frame
  private bool wasOut;

  // Called when delay is active to interject. Once we start re-processing the machine states, we dont need to
  // Keep going
  private bool timerGoing;

  // Time elapsed in the timer
  private float timeElapsed;

  private int numDamaged => GameState.instance.damageManager.numDamaged;

  private bool isDamaged => numDamaged > 0;

  private bool wasDamaged;

  private void Start()
  {
    // The pip starts offset by its rect's x, which is usually negative, placing it off screen;
    // sliding out returns it to that spot.
    xMovement = pipXFM.rect.x;
    targetPosn = pipXFM.anchoredPosition;
    pipXFM.anchoredPosition =
      new Vector2(targetPosn.x - xMovement, targetPosn.y);
  }

  private void LateUpdate()
  {
    // While the game is transitioning, nothing updates, timers included.
    if (FlowManager.isTransitioning) return;

    const string prefix = "{0} Damaged Machines Detected";
    if (numDamaged > 0)
    {
      machineDamagedText.SetLocFormatString(prefix, numDamaged);
    }
    else
    {
      machineDamagedText.SetLocFormatString("No Damaged Machines Detected");
    }

    var _isDamaged = isDamaged;

    // Check if timer is going (aka we need the delay)
    if (timerGoing)
    {
      timeElapsed += Time.deltaTime;

      if (!_isDamaged)
      {
        timerGoing = false;
      }

      else if (timeElapsed >= pipDelay)
      {
        timerGoing = false;
        StopAllCoroutines();
        StartCoroutine(SlidePipIn());
      }
    }

    // If it was out and now isn't damaged - exit screen!
    // This will early stop the slide in coroutine
    if (wasOut && !_isDamaged)
    {
      timerGoing = false;
      StopAllCoroutines();
      StartCoroutine(SlidePipOut());
    }

    // Check if it wasn't out and now is damaged. Start timer to inject damage, unless the timer
    // is already active - eg. If we are damaged and damaged again immediately, keep going!
    else if (!wasOut && _isDamaged)
    {
      timerGoing = true;
      timeElapsed = 0;
    }

    wasOut = _isDamaged;

    wasDamaged = isDamaged;
  }

  private IEnumerator SlidePipIn()
  {
    Player.instance.audio.error.PlayRandomClip(true);
    var startX = pipXFM.anchoredPosition.x;
    var endX = targetPosn.x;
    var startTime = Time.time;
    // The slide timing uses scaled Time.time while the delay uses deltaTime, so both stop during a
    // pause. The final frame may stop just short of the end of the curve.
    while (Time.time - startTime <= animTime)
    {
      pipXFM.anchoredPosition = new Vector2(
        Mathf.Lerp(startX, endX, pipAnimCurve.Evaluate((Time.time - startTime) / animTime)),
        targetPosn.y);
      yield return null;
    }
  }

  private IEnumerator SlidePipOut()
  {
    var startX = pipXFM.anchoredPosition.x;
    var endX = targetPosn.x - xMovement;
    var startTime = Time.time;
    while (Time.time - startTime <= animTime)
    {
      pipXFM.anchoredPosition = new Vector2(
        Mathf.Lerp(startX, endX, pipAnimCurve.Evaluate((Time.time - startTime) / animTime)),
        targetPosn.y);
      yield return null;
    }
  }
}
