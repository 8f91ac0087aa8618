/*
 * Waits frame by frame until UIManager.instance exists, then registers the target behaviour with
 * it, so the order in which Start runs does not matter.
 */
using System.Collections;
using UnityEngine;

public class DisableWhenNoMenuOpen : MonoBehaviour
{
    [SerializeField] private MonoBehaviour targetBehaviour;
    
    private void Start()
    {
        StartCoroutine(DelayedStart());
    }

    private IEnumerator DelayedStart()
    {
        while (UIManager.instance == null)
        {
            yield return null;
        }
        
        UIManager.instance.RegisterComponentDisabler(targetBehaviour);
    }
}
