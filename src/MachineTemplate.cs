/*
 * Declares an empty MonoBehaviour with no fields or methods, used only as an attachable component.
 */
using UnityEngine;


public class MachineTemplate : MonoBehaviour
{
}
