/*
 * Component that holds one public SoundType value on a GameObject.
 */
using UnityEngine;

public class ContextualSound : MonoBehaviour
{
    public SoundType soundType;
}
