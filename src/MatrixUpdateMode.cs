using UnityEngine;

/// <summary>
/// Implicit values 0-3 match the numbers in each comment.
/// </summary>
public enum MatrixUpdateMode
{
    NoOffset,// = 0f min baked means whole block will move
    LocalOffset,//i dunno = 1f min baked means stuff below sea level will move but everything else will not
    AnimatedWorldPosition, //= 2f min baked means stuff sticking out of the ground will move, but other stuff will not.
    DirectTransformReference  //= 3f use system similar to non-matrix visuals
}
