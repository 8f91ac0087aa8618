/*
 * Empty component; ExecuteAlways makes its instances also run in edit mode.
 */
using UnityEngine;

[ExecuteAlways]
public class EditModeStreamingRenderer : MonoBehaviour
{
}
