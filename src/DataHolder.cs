/*
 * Holds a Data reference; each gizmo draw resets a set init flag to false.
 */
using UnityEngine;
using Voxeland5;

public class DataHolder : MonoBehaviour {
    public Data data;
    public bool init;

    public void OnDrawGizmos() {
		if (init) {
			init = false;
		}
	}
}
