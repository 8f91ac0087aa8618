/*
 * An asset listing FMOD audio sources, each paired with a positional offset.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using System;
public class StreamableAudio : ScriptableObject
{
    public AudioSourceData[] audioSourceData;

    [Serializable]
    public struct AudioSourceData
    {
        public FMODAudioSource audioSource;
        public Vector3 offset;
    }
}
