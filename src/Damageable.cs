using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Hit points on an object that damage zones hurt. Each hit takes its amount off, then the object
/// stays invulnerable for a short while; at zero it dies once, and resetting restores it.
/// </summary>
public class Damageable : MonoBehaviour
{
    /// <summary>
    /// One hit: how much, from whom, which way it pushes, and whether it should stop the camera.
    /// </summary>
    public struct DamageMessage
    {
        public int amount;
        public MonoBehaviour damager;
        public Vector3 direction;
        public bool stopCamera;
    }

    public int maxHitPoints = 1;

    [Tooltip("Seconds after a hit during which further hits are ignored.")]
    public float invulnerabilityTime = 0.5f;

    public int currentHitPoints { get; private set; }
    public bool isInvulnerable { get; set; }
    public bool isDead => currentHitPoints <= 0;
    public DamageMessage lastDamage { get; private set; }

    public UnityEvent OnReceiveDamage = new UnityEvent();
    public UnityEvent OnDeath = new UnityEvent();
    public UnityEvent OnResetDamage = new UnityEvent();

    private float timeSinceLastHit;

    private void Awake()
    {
        ResetDamage();
    }

    private void Update()
    {
        if (isInvulnerable)
        {
            timeSinceLastHit += Time.deltaTime;
            if (timeSinceLastHit >= invulnerabilityTime)
            {
                isInvulnerable = false;
                timeSinceLastHit = 0f;
            }
        }
    }

    public void ResetDamage()
    {
        currentHitPoints = maxHitPoints;
        isInvulnerable = false;
        timeSinceLastHit = 0f;
        OnResetDamage.Invoke();
    }

    /// <summary>
    /// Ignored while dead or invulnerable, and for hits of no amount.
    /// </summary>
    public void ApplyDamage(DamageMessage data)
    {
        if (isDead || isInvulnerable || data.amount <= 0)
        {
            return;
        }

        lastDamage = data;
        currentHitPoints = Mathf.Max(0, currentHitPoints - data.amount);
        isInvulnerable = invulnerabilityTime > 0f;
        timeSinceLastHit = 0f;

        OnReceiveDamage.Invoke();
        if (isDead)
        {
            OnDeath.Invoke();
        }
    }
}
