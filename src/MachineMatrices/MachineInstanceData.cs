/*
 * Holds the matrix data for a machine's transform hierarchy. MachineMatrixData is a root matrix
 * plus dynamic local matrices, and it can be copied into an existing instance. MatrixData keeps a
 * map from GameObject instance IDs to positions in xfms. InitDictionary must run before
 * GetDynamicIndex or SetIndexRef, because both read that map.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MachineMatrices {
  [System.Serializable]
  public struct MachineMatrixData {
    public Matrix4x4[] dynamicLocalMats;
    public Matrix4x4 rootMatrix;

    public void CopyFrom(in MachineMatrixData other)
    {
      rootMatrix = other.rootMatrix;
      
      WELVEREL_Utils.CopySimpleStructArray(ref dynamicLocalMats, other.dynamicLocalMats);

    }
  }

  [System.Serializable]
  public class MatrixData {
    public List<Transform> xfms;
    public MatrixInstData[] matrices;
    public int[] dynamicIndices;
    public int[] forceUpdateIndices;

    public Matrix4x4[] dynamicInitialValues;
    public Matrix4x4 rootMatrix;
    public Dictionary<int, int> xfmIndices;

    public void InitDictionary()
    {
      if (xfmIndices == null)
      {
        xfmIndices = new Dictionary<int, int>();
      }
      else
      {
        xfmIndices.Clear();
      }
      
      for (var i = 0; i < xfms.Count; i++)
      {
        // If a GameObject appears more than once in xfms, later entries overwrite earlier ones, so
        // the last index wins.
        xfmIndices[xfms[i].gameObject.GetInstanceID()] = i;
      }
    }

    /// <summary>
    /// Returns the slot in dynamicIndices, not in xfms. For example, with the transform at xfms
    /// index 7 and dynamicIndices {2, 7}, the result is 1. It returns -1 when the transform is
    /// null, unmapped or not dynamic.
    /// </summary>
    public int GetDynamicIndex(Transform xfm) {
      if (xfm == null) return -1;

      if (xfmIndices.TryGetValue(xfm.gameObject.GetInstanceID(), out var xfmIndex))
      {
        for (var i = 0; i < dynamicIndices.Length; i++)
        {
          if (dynamicIndices[i] == xfmIndex)
          {
            return i;
          }
        }
      }

      return -1;
    }
    
    public void WriteToTransforms(in Matrix4x4[] worldMatrices, in List<Transform> forceUpdateXfms) {
      for (var i = 0; i < forceUpdateIndices.Length; i++) {
        // forceUpdateXfms[i] is paired with forceUpdateIndices[i], so both must have the same
        // order and the list must be at least as long.
        var trueMatIndex = forceUpdateIndices[i];
        WELVEREL_Utils.SetFromWorldMatrix(forceUpdateXfms[i], worldMatrices[trueMatIndex]);
      }
    }

    public bool SetIndexRef(in Transform xfm, out int index)
    {
      if (!xfmIndices.TryGetValue(xfm.gameObject.GetInstanceID(), out index))
      {
        index = -1;
      }
      return index >= 0;
    }
  }
}
