using UnityEngine;

public class PowerCable : MonoBehaviour
{
	public float dipRate=0.25f;
	public Transform wireMeshXfm;
	public BezierCableMesh cableMesh;

	Vector3 nodeA, nodeB;

	public void Clear()
	{
		WELVEREL_Utils.Recycle(gameObject);
	}

	[ContextMenu("Rebuild")]
	public void Rebuild() {
		// Rebases the cable so nodeA is the origin. nodeA must hold the world position on entry,
		// and a second call without resetting the nodes gives a different result.
		var nodeBOffset = nodeB - nodeA;
		// Clears rotation and scale so local offsets equal world offsets.
		transform.rotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		transform.position = nodeA;
		nodeB = nodeBOffset;
		nodeA = Vector3.zero;
		var handleA = nodeBOffset * 0.2f; // Always make it so that the bends of the cord are always at least 20% property towards the nodes.
		var handleB = nodeBOffset * 0.8f;
		// Sag scales with cable length: with dipRate 0.25 over a 10 m span, the handles drop 0.5
		// m.
		var gravityDip = dipRate * 0.2f * nodeBOffset.magnitude; //Dip is 20% of the curved amount since handle A and B are 20% and 80% of the main distance.
		handleA.y -= gravityDip;
        handleB.y -= gravityDip;
		cableMesh.RebuildForHandles(nodeA, handleA, handleB, nodeB);
    }
}
