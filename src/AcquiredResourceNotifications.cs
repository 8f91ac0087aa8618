/*
 * Tracks resource pickups per resource and reports two running totals to the system log after
 * every pickup. One total is a streak that keeps growing while pickups of that resource continue.
 * The other is a per-batch total that RefreshStreaks empties, so it only covers pickups since the
 * last refresh. RefreshStreaks must be called regularly to drop streaks whose last change is older
 * than the time check allows.
 */
using System.Collections.Generic;
using UnityEngine;

public class AcquiredResourceNotifications
{
    [SerializeField]
    private float streakDuration = 2f;

    /// <summary>
    /// One live streak per resource, created on its first pickup and removed by RefreshStreaks once
    /// it expires.
    /// </summary>
    private Dictionary<ResourceInfo, Streak> activeStreaks = new Dictionary<ResourceInfo, Streak>();
    private Dictionary<ResourceInfo, int> thisFrameStreaks = new Dictionary<ResourceInfo, int>();

    public void OnCollectResource(ResourceInfo info, int quantity)
    {
        if (!activeStreaks.ContainsKey(info))
        {
            activeStreaks.Add(info, new Streak(info, quantity));
        }
        else
        {
            activeStreaks[info].quantity += quantity;
            // Each new pickup resets the expiry clock, so a streak survives as long as pickups
            // keep arriving.
            activeStreaks[info].timeLastChanged = Time.time;
        }

        if (!thisFrameStreaks.ContainsKey(info))
        {
            thisFrameStreaks.Add(info, quantity);
        }
        else
        {
            thisFrameStreaks[info] += quantity;
        }

        UIManager.instance.systemLog.OnCollectResource(info, activeStreaks[info].quantity, thisFrameStreaks[info]);
    }

    public void RefreshStreaks()
    {
        // Expired streaks are collected first because removing from a dictionary while enumerating
        // its Values throws InvalidOperationException.
        List<Streak> expiredStreaks = new List<Streak>();

        foreach (var streak in activeStreaks.Values)
        {
            if (WELVEREL_Utils.TimeElapsed(streak.timeLastChanged, streakDuration) > 1f)
            {
                expiredStreaks.Add(streak);
            }
        }

        foreach(var streak in expiredStreaks)
        {
            activeStreaks.Remove(streak.info);
        }

        thisFrameStreaks.Clear();
    }

    private class Streak
    {
        public ResourceInfo info;
        public int quantity;
        public float timeLastChanged;

        public Streak(ResourceInfo info, int quantity)
        {
            this.info = info;
            this.quantity = quantity;
            timeLastChanged = Time.time;
        }
    }
}
