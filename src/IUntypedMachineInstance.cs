/*
 * Non-generic view of a machine instance: efficiency, inventory count, simulation step, grid info
 * and GameObject link.
 */
using UnityEngine;

public interface IUntypedMachineInstance
{
    float curEfficiency { get; }
    void SimUpdate(float dt);
    int numInventories { get; }
    GridInfo GetMyGridInfo();
    void SetMyGridInfo(GridInfo gridInfo);
    void SetGameObjReference(GameObject obj);
}
