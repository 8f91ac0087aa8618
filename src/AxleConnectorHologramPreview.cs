/*
 * Hologram preview that stretches one axle connector along its local z axis to a given length, or
 * hides every connector. Out-of-range indices and an empty connector array are ignored.
 */
using UnityEngine;

public class AxleConnectorHologramPreview : HologramPreview {
    [Header("Port Connections")]
    public GameObject[] axleConnectors;

    public void SetConnectorLength(int index, int length) {
        if(axleConnectors.Length == 0 || index < 0 || index >= axleConnectors.Length)
            return;

        Vector3 localScale = axleConnectors[index].transform.localScale;
        localScale.z = length;
        axleConnectors[index].transform.localScale = localScale;
    }

    public void HideConnectors() {
        foreach(var axleConnector in axleConnectors) {
            WELVEREL_Utils.ToggleActive(axleConnector, false);
        }
    }
}
