/*
 * Tracks a meter that starts full, drains each frame at a per-second rate down to zero, and sends
 * its fill fraction to a bar; both refills flash the bar.
 */
using UnityEngine;

public class PlayerMeter : MonoBehaviour
{
    [SerializeField] private float maxAmount;
    [SerializeField] private float depreciationSpeed;
    [SerializeField] private MeterUI ui;

    private float currentAmount;

    public float fillAmount => currentAmount / maxAmount;

    private void Start()
    {
        currentAmount = maxAmount;
    }

    private void Update()
    {
        // Scaling by frame time makes depreciationSpeed a per-second rate, so speed 2 drains 1
        // over half a second, and the clamp keeps it within 0 and maxAmount.
        currentAmount = Mathf.Clamp(currentAmount - depreciationSpeed * Time.deltaTime, 0f, maxAmount);
        ui.UpdateBar(fillAmount);
    }

    public void Refill()
    {
        currentAmount = maxAmount;
        ui.FlashBar(0.75f);
    }

    public void Refill(float amount)
    {
        currentAmount = Mathf.Clamp(currentAmount + amount, 0f, maxAmount);
        ui.FlashBar(0.75f);
    }
}
