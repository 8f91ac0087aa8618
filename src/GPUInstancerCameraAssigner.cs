/*
 * An empty component: it declares no fields or methods, so attaching it adds no behaviour.
 */
using GPUInstancer;
using UnityEngine;

public class GPUInstancerCameraAssigner : MonoBehaviour
{
}
