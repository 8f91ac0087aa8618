/*
 * Serialized renderer, collider, light and behaviour references, exposed only through read-only
 * properties so that other code cannot reassign them.
 */
using UnityEngine;

public class ProceduralComponent : MonoBehaviour
{
    [SerializeField]
    Renderer _renderer;
    [SerializeField]
    Collider _collider;
    [SerializeField]
    Light _light;
    [SerializeField]
    MonoBehaviour _monoBehavior;

    public Renderer renderer => _renderer;
    public Collider collider => _collider;
    public Light light => _light;
    new public MonoBehaviour monoBehaviour => _monoBehavior;
}
