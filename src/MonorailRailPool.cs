/*
 * Scene singleton holding the rail hologram materials and an object pool of StreamableMonorailRail
 * previews.
 */
using UnityEngine;

public class MonorailRailPool : MonoBehaviour
{
    public Material hologramRailMaterial, hologramInvalidRailMaterial, hologramEraseRailMaterial, buildRailMaterial;

    public static MonorailRailPool instance;
    public StreamableMonorailRail prefab;
    public int poolStartSize = 20;
    public ObjectPool monorailRailPool;

    #region monobehaviour

    private void Awake()
    {
        // The static instance is set in Awake. The pool itself exists only after Start, so
        // GetMonorailRailInstance and RecycleInstance need Start to have run first.
        instance = this;
    }

    private void Start()
    {
        ObjectPool.SetupPool(prefab, poolStartSize);
        monorailRailPool = ObjectPool.GetPool(prefab.gameObject);
    }
    #endregion

    public StreamableMonorailRail GetMonorailRailInstance()
    {
        // A pooled object is taken and its StreamableMonorailRail component returned.
        var obj = monorailRailPool.InstantiateObject();
        StreamableMonorailRail monorailInst = obj.GetComponent<StreamableMonorailRail>();
        return monorailInst;
    }

    public void RecycleInstance(StreamableMonorailRail inst)
    {
        monorailRailPool.CleanupObject(inst.gameObject);
    }
}
