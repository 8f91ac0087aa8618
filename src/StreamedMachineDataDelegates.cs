/*
 * Three generic delegates over an instance struct T and its definition V, each taking the instance
 * and its StreamedMachineData by ref. They handle a state update with local matrices and dt, an
 * audio update returning a bool, and a transform update.
 */
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// A Span lets the callee write matrices into memory the caller owns without allocating.
/// </summary>
public delegate void UpdateStateFunction<T, V>(ref T inst, System.Span<Matrix4x4> dynamicLocalMatrices, ref StreamedMachineData<T, V> streamedData, float dt)
    where T : struct, IMachineInstance<T, V>, IMachineInstance<T>
    where V : MachineDefinition<T, V>;

public delegate bool UpdateAudioStateFunction<T, V>(ref T inst, ref StreamedMachineData<T, V> streamedData)
    where T : struct, IMachineInstance<T, V>, IMachineInstance<T>
    where V : MachineDefinition<T, V>;

public delegate void UpdateTransformFunction<T, V>(ref T inst, ref StreamedMachineData<T, V> streamedData)
    where T : struct, IMachineInstance<T, V>, IMachineInstance<T>
    where V : MachineDefinition<T, V>;
