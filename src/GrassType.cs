using UnityEngine;
using Voxeland5;

#pragma warning disable 0108

/// <summary>
/// Holds no state or behaviour; Start and Update do nothing.
/// </summary>
public class GrassType : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {

    }

    // Update is called once per frame
    void Update() {

    }
}
