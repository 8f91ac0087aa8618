/*
 * MonoBehaviour that DatabankUI references as its logs panel. It exposes Set for an entry.
 */
using UnityEngine;

public class DatabankLogsList : MonoBehaviour
{
    public void Set(DatabankEntryData entry)
    {

    }
}
