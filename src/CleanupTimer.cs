using UnityEngine;

public class CleanupTimer : MonoBehaviour
{
    public float timeUntilCleanup = 1.0f;            // the object cleanup time, must be greater than zero to take effect
    public float durationVariance = 0.0f;           // a random variance applied to timeUntilCleanup when no custom cleanup time override is passed in
    public float timeRemaining => _timeRemaining;   // how much longer will this instance be active before cleanup is triggered

    private float _timeRemaining = -1;              // how much longer will this instance be active before cleanup is triggered
    private GameObject prefabPool;                  // if we got spawned from a pool, this is the pool Prefab ref
    
    public GameObject myPrefabPool => prefabPool;

    public void SetupPoolPrefab(GameObject prefabObj)
    {
        prefabPool = prefabObj;
    }

    public void ActivateTimer(float timer = -1)
    {
        // A timer of zero or more is used as given, zero included. A negative value picks the
        // randomized time.
        enabled = true;
        // if no timer override is passed in, get a timer value from the randomized max of timeUntilCleanup +/- durationVariance, or just pull in the serialized timeUntilCleanup is no variance is set
        _timeRemaining = (timer >= 0) ? timer : RandomizedCleanupTime();
    }

    private float RandomizedCleanupTime()
    {
        // With timeUntilCleanup 1 and variance 0.4 the result lies between 0.8 and 1.2. The floor
        // of 1e-6 keeps a large variance from giving zero or less.
        return (durationVariance > 0 && timeUntilCleanup > 0) ? Mathf.Max(1e-6f, timeUntilCleanup + (UnityEngine.Random.value - 0.5f) * durationVariance) : timeUntilCleanup;
    }

    public void Cleanup()
    {
        // Objects never given a pool prefab are destroyed instead of recycled.
        if( prefabPool == null)
        {
            Debug.LogWarningFormat("Destroying unpooled object! {0}", WELVEREL_Utils.FullPath(gameObject));
            Destroy(gameObject);
            return;
        }

        // we'll try sending the "Stop" message to our game object and all children, letting it do any cleanup we choose like disable particle loops, hide model components, etc
        gameObject.SendMessage("Stop", SendMessageOptions.DontRequireReceiver);

        // we'll attempt to find the object pool for our assigned Prefab ref
        ObjectPool objPool = ObjectPool.GetPool(prefabPool);

        // if we found a pool for this instance, lets have the pool cleanup this object, recycling it for later use
        if(objPool != null)
        {
            // Only reached when a pool exists for the prefab. Otherwise the object is left as it
            // is.
            objPool.CleanupObject(gameObject);
        }
    }
}
