/*
 * Pools GameObject instances per prefab. The static AllPools registry maps each prefab's instance
 * ID to a pool, and SetupPool either creates that pool or grows it. InstantiateObject hands out an
 * idle instance, growing the pool when none is left, then sets its pose, activates it and sends it
 * "Play". CleanupObject and CleanupAll deactivate instances and queue them again. The static
 * CleanupDict is shared by all pools and caches each instance's CleanupTimer. Each pool's
 * instances sit under a holder object beneath one persistent "Pools" root.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool
{
    /// <summary>
    /// IDs of idle instances, reused first-in first-out; an ID sits either here or in usedItems.
    /// </summary>
    private readonly Queue<int> unusedItems = new Queue<int>();
    private readonly HashSet<int> usedItems = new HashSet<int>();
    /// <summary>
    /// Its count sizes the automatic growth step.
    /// </summary>
    private readonly HashSet<GameObject> allItems = new HashSet<GameObject>();
    private readonly Dictionary<int, GameObject> objLookup = new Dictionary<int, GameObject>();
    public GameObject prefab;
    public Transform myXfm;

    public bool isFull { get { return unusedItems.Count == 0; } }

    public int numAvailable { get { return unusedItems.Count; } }

    /// <summary>
    /// Setup must run before any other instance call, since AddItem needs prefab and myXfm; a count
    /// of 0 creates nothing, and the first request then adds 1.
    /// </summary>
    public void Setup(GameObject newPrefab, int count)
    {
        var poolGO = new GameObject(string.Format("{0} Pool", newPrefab.name));
        myXfm = poolGO.transform;
        myXfm.SetParent(poolsGroup);

        prefab = newPrefab;
        for (int i = 0; i < count; i++)
        {
            AddItem();
        }
    }

    /// <summary>
    /// Each new instance gets a disabled CleanupTimer with timeUntilCleanup -1, registered in
    /// CleanupDict, and stays inactive until it is requested.
    /// </summary>
    void AddItem()
    {
        var go = GameObject.Instantiate(prefab, myXfm);
        allItems.Add(go);
        int id = go.GetInstanceID();
        objLookup[id] = go;
        if (go.TryGetComponent<CleanupTimer>(out CleanupTimer ct) == false)
            ct = go.AddComponent<CleanupTimer>();
        ct.timeUntilCleanup = -1f;
        ct.enabled = false;
        CleanupDict[id] = ct;
        ct.SetupPoolPrefab(prefab);
        go.SetActive(false);
        unusedItems.Enqueue(id);
    }

    public void ExpandPool()
    {
        // Grows by 20%, rounded up, at least 1, capped at 50: 12 items add 3, 300 items add 50.
        int amount = Mathf.Max(1, Mathf.Min(50, Mathf.CeilToInt(allItems.Count * 0.2f)));
        ExpandPool(amount);
    }

    /// <summary>
    /// Only grows: with 8 items, a total of 5 does nothing and a total of 12 adds 4.
    /// </summary>
    public void ExpandPoolToTotal(int newPoolTotal)
    {
        int amount = newPoolTotal - allItems.Count;
        if (amount > 0)
        {
            ExpandPool(amount);
        }
    }

    public void ExpandPool(int amountToExpand)
    {
        for (int i = 0; i < amountToExpand; i++)
        {
            AddItem();
        }
    }

    /// <summary>
    /// The object is always deactivated, but its ID is queued only if it was in use, so returning
    /// it twice never queues it twice.
    /// </summary>
    public void CleanupObject(GameObject obj)
    {
        int id = obj.GetInstanceID();
        if (usedItems.Contains(id))
        {
            usedItems.Remove(id);
            unusedItems.Enqueue(id);
        }
        obj.SetActive(false);
    }

    public void CleanupAll()
    {
        foreach (var id in usedItems)
        {
            objLookup[id].SetActive(false);
            unusedItems.Enqueue(id);
        }
        // The set is cleared after the loop because changing it during foreach would throw.
        usedItems.Clear();
    }

    public GameObject InstantiateObject()
    {
        return InstantiateObject(Vector3.zero, Quaternion.identity);
    }

    public GameObject InstantiateObject(Vector3 position, Quaternion rotation)
    {
        //thankfully.... Queue<T> is implemented with a circular backing array, 
        //can be grow endlessly without running out of space
        if (unusedItems.Count == 0)
            ExpandPool();
        // The timer comes from CleanupDict, or failing that from GetComponent.
        int id = unusedItems.Dequeue();

        var go = objLookup[id];
        CleanupTimer ct;
        if (CleanupDict.ContainsKey(id))
        {
            ct = CleanupDict[id];
        }
        else
        {
            ct = go.GetComponent<CleanupTimer>();
        }
        if (ct != null)
        {
            ct.ActivateTimer(-1);
        }
        usedItems.Add(id);
        // The pose and the prefab's scale are set before SetActive(true), so enable handlers see
        // the new placement.
        go.transform.position = position;
        go.transform.rotation = rotation;
        go.transform.localScale = prefab.transform.localScale;
        go.SetActive(true);
        // Calls any Play method on the object's components; with no receiver, nothing happens.
        go.SendMessage("Play", SendMessageOptions.DontRequireReceiver);
        return go;
    }

    #region Static
    /// <summary>
    /// Keyed by the prefab's instance ID, not by spawned instances.
    /// </summary>
    public static Dictionary<int, ObjectPool> AllPools = new Dictionary<int, ObjectPool>();
    public static Dictionary<int, CleanupTimer> CleanupDict = new Dictionary<int, CleanupTimer>();
    private static Transform _poolsGroup = null;
    /// <summary>
    /// Created on demand and kept across scene loads; a new root is made if the old one was
    /// destroyed.
    /// </summary>
    public static Transform poolsGroup
    {
        get
        {
            if (_poolsGroup == null || _poolsGroup.gameObject == null)
            {
                _poolsGroup = new GameObject("Pools").transform;
                GameObject.DontDestroyOnLoad(_poolsGroup);
            }
            return _poolsGroup;
        }
    }
    /// <summary>
    /// After CleanupAll every ID is idle, so the loop over unusedItems drops all of this pool's
    /// timers; destroying the holder also destroys its instances.
    /// </summary>
    public static void ClearPool(GameObject prefab)
    {
        if (prefab == null) return;
        var id = prefab.GetInstanceID();
        if (AllPools.ContainsKey(id))
        {
            var pool = AllPools[id];
            pool.CleanupAll();
            if (pool.myXfm != null)
                GameObject.Destroy(pool.myXfm.gameObject);
            foreach (int key in pool.unusedItems)
            {
                CleanupDict.Remove(key);
            }
            AllPools.Remove(id);
        }
    }

    /// <summary>
    /// Destroying the root removes every pool's objects at once.
    /// </summary>
    public static void ClearAllPools()
    {
        if (_poolsGroup != null && _poolsGroup.gameObject != null)
        {
            GameObject.Destroy(_poolsGroup.gameObject);
        }
        _poolsGroup = null;
        AllPools.Clear();
        CleanupDict.Clear();
    }

    public static void CleanupAllPools()
    {
        foreach (var pool in AllPools.Values)
        {
            pool.CleanupAll();
        }
    }

    public static void SetupPool(Component poolable, int count = 5)
    {
        if (poolable == null) return;
        SetupPool(poolable.gameObject, count);
    }

    public static ObjectPool GetPool(GameObject obj)
    {
        if (obj != null)
        {
            var id = obj.GetInstanceID();
            if (AllPools.ContainsKey(id))
            {
                return AllPools[id];
            }
        }
        return null;
    }

    /// <summary>
    /// A repeat call never shrinks the pool: SetupPool(p, 5) followed by SetupPool(p, 8) adds 3.
    /// </summary>
    public static ObjectPool SetupPool(GameObject poolable, int count = 5)
    {
        if (poolable == null) return null;
        var id = poolable.GetInstanceID();
        if (!AllPools.ContainsKey(id))
        {
            var pool = new ObjectPool();
            pool.Setup(poolable, count);
            AllPools[id] = pool;
            return pool;
        }
        else
        {
            var pool = AllPools[id];
            pool.ExpandPoolToTotal(count);
            return pool;
        }
    }
    #endregion
}
