using UnityEngine;

/// <summary>
/// Holds no state or behaviour; Start and Update do nothing.
/// </summary>
public class Tile : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
