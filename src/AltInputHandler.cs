/*
 * Buffers timestamped look input and returns a smoothed value on request. The component's OnLook
 * forwards each Look value into lookInput, whose ProcessLookInput appends it to a buffer.
 * GetLookInput later prunes old samples and returns the newest direction, scaled by a
 * time-weighted average of recent magnitudes. Near-zero input clears the buffer, so the output
 * drops to zero at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class AltInputHandler : MonoBehaviour
{
    public PlayerInput playerInput;
    /// <summary>
    /// True only while the active scheme's name is exactly "KeyboardMouse".
    /// </summary>
    public bool isUsingMouse { get { return playerInput.currentControlScheme == "KeyboardMouse"; } }
    [NonSerialized]
    public GroundbreakerMovementActions inputActions;

    public class CameraMovementInputs
    {
        [Header("Character Input Values")]
        private Vector2 look;

        public void OnLook(InputValue value)
        {
            ProcessLookInput(value.Get<Vector2>());
        }

        public void ProcessLookInput(Vector2 newLookInput)
        {
            smoothingBuffer.Add(new Vector3(newLookInput.x, newLookInput.y, Time.realtimeSinceStartup));
            Vector3 lastInput = smoothingBuffer[smoothingBuffer.Count - 1];
            // Input whose absolute x plus absolute y is under 0.0001 counts as released: history
            // and output are dropped, so the next read returns zero.
            if (Mathf.Abs(lastInput.x) + Mathf.Abs(lastInput.y) < 0.0001f)
            {
                mostRecentOutput = Vector2.zero;
                smoothingBuffer.Clear();
            }
        }

        private List<UnityEngine.Vector3> smoothingBuffer = new List<Vector3>();
        private Vector2 mostRecentOutput = Vector2.zero;

        public Vector2 GetLookInput(float smoothingBufferTime = 1f / 15f)
        {            
            float smoothingCutOffTime = Time.realtimeSinceStartup - smoothingBufferTime;
            if (smoothingBuffer.Count == 0)
            {
                mostRecentOutput = Vector2.zero;
                return mostRecentOutput;
            }

            float netMagnitude = 0;
            int inputCounter = 0;
            float timeSum = 0;

            float currentTime = Time.realtimeSinceStartup;
            for(int i = smoothingBuffer.Count - 1; i >= 0; i--)
            {
                // The newest sample is never pruned, so a direction always remains. Walking
                // backwards keeps each removal from shifting the entries not yet visited.
                if (i < smoothingBuffer.Count - 1 && smoothingBuffer[i].z < smoothingCutOffTime)
                {
                    smoothingBuffer.RemoveAt(i);
                    continue;
                }

                inputCounter++;

                // Weight is how long a sample stayed newest, divided by its rank. The newest also
                // gets smoothingBufferTime added, which keeps timeSum positive. Example at now 1.0
                // with a 1/15 window: B (magnitude 1, t .98) weighs .0867 and A (magnitude 2, t
                // .95) weighs .015, giving .1167/.1017 ≈ 1.15 along B.
                float weight = (currentTime - smoothingBuffer[i].z) / inputCounter;
                if(i == smoothingBuffer.Count-1)
{
                    weight += smoothingBufferTime;
                }

                netMagnitude += new Vector2(smoothingBuffer[i].x, smoothingBuffer[i].y).magnitude * weight;
                timeSum += weight;
                currentTime = smoothingBuffer[i].z;
            }

            if(inputCounter > 0)
            {
                mostRecentOutput = new Vector2(smoothingBuffer[smoothingBuffer.Count - 1].x, smoothingBuffer[smoothingBuffer.Count - 1].y).normalized *
                    netMagnitude / timeSum;
                return mostRecentOutput;
            }
            else //If no input to averages, just read the most recent output;
            {
                smoothingBuffer.Add(new Vector3(mostRecentOutput.x, mostRecentOutput.y, Time.realtimeSinceStartup));
                return mostRecentOutput;
            }
        }
    }

    public CameraMovementInputs lookInput = new CameraMovementInputs();

    // Start is called before the first frame update
    void Start()
    {
        inputActions = new GroundbreakerMovementActions();
        inputActions.Player.Enable();
    }

    public void OnLook(InputValue value)
    {
        lookInput.ProcessLookInput(value.Get<Vector2>());
    }
}
