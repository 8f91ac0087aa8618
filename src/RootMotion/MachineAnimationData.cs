using System;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.Playables;

namespace RootMotion{
	public class TQ{
		public Vector3 t;
		public Quaternion q;
		
		public TQ(Vector3 translation, Quaternion rotation){
			t = translation;
			q = rotation;
		}
	}

}

namespace MachineAnimations{
	/// <summary>
	/// The fields only name the slot layout. The state lives in shared arrays: two floats at
	/// floatIndex (position, transition time) and one bool at boolIndex.
	/// </summary>
	public struct CycleAnimState{
		public const int NUM_FLOATS = 2;
		public const int NUM_BOOLS = 1;

		public float curCyclePos;
		public float curTransitionTime;
		public bool wasOn;

		public static void Reset(ref float[] floatData, ref bool[] boolData, in int floatIndex, in int boolIndex, float initialCyclePos = 0f, float cycleTime = 0f){
			// Position is stored in seconds, not as a fraction. An initialCyclePos of 0.25 with
			// cycleTime 2 gives 0.5.
			floatData[floatIndex] = initialCyclePos * cycleTime;
			floatData[floatIndex+1] = 0f;
			boolData[boolIndex] = false;
		}
	}


	[System.Serializable]
	public abstract class BaseAnimData{

		protected bool isValid = false;
		
		[HideInInspector] public int floatIndex; //2 floats
		[HideInInspector] public int boolIndex; //1 bool


		public LoopType loop;

		[Range(0f, 1f)] public float initialCyclePos = 0f;


		public TransitionType transitionType;
		
		[Min(0f)] public float rampUpDuration;

		// set to somthing non-zeroish to prevent unstable simulation
		[Min(1e-9f)]public float windDownDuration;

		[Min(1e-4f)]public float cycleTime = 1f;


		public abstract void CheckIsValid();

		protected void GetValues(in float[] floatData, in bool[] boolData, out float curCyclePos, out float curTransitionTime, out bool wasOn){
			curCyclePos = floatData[floatIndex];
			curTransitionTime = floatData[floatIndex+1];
			wasOn = boolData[boolIndex];
		}


		public bool IsValid(){ return isValid; }

		/// <summary>
		/// Reserves slots in the shared arrays; invalid pieces get none. Validity must be set
		/// before this runs, and the arrays given to Reset must be sized from the totals.
		/// </summary>
		public void SetupCounts(ref int floatCount, ref int boolCount){
			if(!IsValid())
				return;
			
			floatIndex = floatCount;
			floatCount += 2;
			
			boolIndex = boolCount;
			boolCount += 1;
		}

		public virtual void Reset(ref float[] floatData, ref bool[] boolData, bool isOn = false){
			isValid = false;
			CheckIsValid();

			// Min attributes only limit inspector edits, so bad values are also clamped here
			// before cycleTime is used to seed the position below.
			if(cycleTime <= 0f) //prevent div by zero
				cycleTime = 1f;

			if(windDownDuration <= 0f)
				windDownDuration = 1e-9f; //we cant use 0 since that results in an unstable simulation

			
			if(!isValid)
				return;

			CycleAnimState.Reset(ref floatData, ref boolData, floatIndex, boolIndex, initialCyclePos, cycleTime);
		}


		public void UpdateCycles(float dt, bool isOn, ref float[] floatData, ref bool[] boolData){
			ref bool wasOn = ref boolData[boolIndex];
			ref float curCyclePos = ref floatData[floatIndex];
			ref float curTransitionTime = ref floatData[floatIndex+1];

			//--Check state transitions--\\
			if(isOn != wasOn){ //Check if was transitioning off, but switched back on
				wasOn = isOn;

				//set transition time
				if(isOn){
					curTransitionTime = rampUpDuration;
				} else {
					curTransitionTime = windDownDuration;

					// In ping-pong, positions past cycleTime are the return half. Mirroring them
					// gives the same pose in the first half, so reversing heads back toward 0
					// without a jump. With cycleTime 1, 1.3 becomes 0.7.
					if(transitionType == TransitionType.ReverseToStart && loop == LoopType.PingPong && curCyclePos > cycleTime){
						curCyclePos = 2f * cycleTime - curCyclePos;
					}
				}
			}

			//--update time--\\

			if(curTransitionTime <= 0f){
				if(isOn){
					curCyclePos += dt;
				}
			} else {
				if(isOn){
					// The ramp ends inside this step, so the part of dt after it runs at full
					// speed.
					if(curTransitionTime <= dt){
						// The ramp speed rises linearly from 0 to 1 as curTransitionTime counts
						// down, sampled at the middle of the step. With rampUpDuration 1,
						// remaining 1 and dt 0.1, the factor is 1 - 0.95 = 0.05, so the position
						// advances 0.005.
						curCyclePos += curTransitionTime * (1f - Mathf.Max(0f, (curTransitionTime - 0.5f*dt)/rampUpDuration) );
						curCyclePos +=  dt - curTransitionTime;
					} else {
						curCyclePos += dt * (1f - Mathf.Max(0f, (curTransitionTime - 0.5f*dt)/rampUpDuration) );
					}
					curTransitionTime -= dt;
				} else {
					switch(transitionType){
						case TransitionType.FreezeInstantly:
							// Ending the transition here means later off-frames take the branch
							// above and never move the position.
							curTransitionTime = 0f;
							break;

						//Cycle back to or toward the start point, but still CYCLE, not reverse
						case TransitionType.CycleToStartPoint:
							curCyclePos += dt;
							// Keeps running to the end of the cycle, or of both halves for
							// ping-pong, then snaps to 0 and ends the transition.
							if(curCyclePos >= cycleTime && (loop != LoopType.PingPong || curCyclePos >= cycleTime*2f)){
								curCyclePos = 0f;
								curTransitionTime = 0f;
							}
							break;

						//Will reverse toward the start point
						case TransitionType.ReverseToStart:
							curCyclePos -= dt;

							if(curCyclePos <= 0f){
								curCyclePos = 0f;
								curTransitionTime = 0f;
							}
							break;

						case TransitionType.SlowDown:
							curTransitionTime -= dt;
							// Speed falls linearly with the remaining wind-down time and clamps at
							// 0, after which the position stops. windDownDuration is the divisor
							// here, which is why Reset never leaves it at 0. With windDownDuration
							// 1, remaining 1 and dt 0.1, the factor is (0.9 - 0.05) / 1 = 0.85.
							curCyclePos += dt * Mathf.Max(0f, (curTransitionTime - 0.5f*dt)/windDownDuration);
							break;

						default:
							break;
					}
				}
			}


			//--loop--\\

			
			switch(loop){
				case LoopType.Loop:
					// Terminates only while cycleTime is above 0, which Reset enforces. A value
					// exactly equal to cycleTime is kept, not wrapped to 0.
					while(curCyclePos > cycleTime){
						curCyclePos -= cycleTime;
					}
					break;

				case LoopType.PingPong:
					while(curCyclePos > cycleTime * 2f){
						curCyclePos -= cycleTime * 2f;
					}
					break;

				default:
				// Unknown loop types are treated as one-shot and clamp at the end of the cycle.
				case LoopType.OneShot:
					if(curCyclePos > cycleTime)
						curCyclePos = cycleTime;
					break;
			}
		}
	}








	[System.Serializable]
	public class AnimShakerData : IAnimImplementation
	{
		//----Interface----\\

		protected bool isValid = false;
		

		public Transform xfm;

		[SerializeField] private Vector3 baseScale;
		[SerializeField] private Vector3 translationStrength;
		[SerializeField] private Vector3 rotationStrength;
		[Min(1e-7f)][SerializeField] private float speed;
		[SerializeField] private Vector3 positionStart;
		[SerializeField] private Vector3 rotationStart;

		[HideInInspector][Min(0f)] public int randomSeed;
		[HideInInspector] public CurveAxes animatedAxes;
		[HideInInspector] public bool animatedRotation;

		[HideInInspector] public int floatIndex;
		[HideInInspector] public int boolIndex;

		private Quaternion originalRotation;

		private float translationXSeedOffset;
		private float translationYSeedOffset;
		private float translationZSeedOffset;
		private float rotationXSeedOffset;
		private float rotationYSeedOffset;
		private float rotationZSeedOffset;


		public void ResetRotationFromEuler(){
			originalRotation = Quaternion.Euler(rotationStart);
		}


		public bool IsValid(){ return isValid; }

		public void CheckIsValid(){
			isValid = xfm != null; //didnt really want to bother with anything more complecated here since this one is just for a simple testing/demo purpose
		}


		public void SetupCounts(ref int floatCount, ref int boolCount){
			if(!IsValid())
				return;
			
			floatIndex = floatCount;
			floatCount++;

			boolIndex = boolCount;//this one has a bool for on VS off, and a bool for
			boolCount += 2;   //tracking on a per-frame basis if we have matix info etc. (for performance reasons in the matrix refresh)
		}


		public void Reset(ref float[] floatData, ref bool[] boolData, bool isOn = false){
			CheckIsValid();

			
			//Set randomization 'offsets' to our noise to use (will just offset into our noise function to allow us to get different results using the same noisemixer)
			int tempRand = randomSeed & 8191; //force within proper range
			translationXSeedOffset = 99999f * tempRand / 8191f;
			
			tempRand = (tempRand * 97 + 4153) & 8191;
			translationYSeedOffset = 99999f * tempRand / 8191f;
			
			tempRand = (tempRand * 97 + 4153) & 8191;
			translationZSeedOffset = 99999f * tempRand / 8191f;
			
			tempRand = (tempRand * 97 + 4153) & 8191;
			rotationXSeedOffset = 99999f * tempRand / 8191f;
			
			tempRand = (tempRand * 97 + 4153) & 8191;
			rotationYSeedOffset = 99999f * tempRand / 8191f;
			
			tempRand = (tempRand * 97 + 4153) & 8191;
			rotationZSeedOffset = 99999f * tempRand / 8191f;
			
			
			originalRotation = Quaternion.Euler(rotationStart);
			
			if(!isValid)
				return;

			ShakerAnimState.Reset(ref floatData, ref boolData, floatIndex, boolIndex);
			
			xfm.localPosition = positionStart;
			xfm.localRotation = originalRotation;
		}
		


		public void RunAnim(float dt, bool isOn, ref float[] floatData, ref bool[] boolData){
			boolData[boolIndex] = isOn;
			if(isOn){
				// The noise phase advances only while on, at speed units per second, so switching
				// off freezes the phase.
				floatData[floatIndex] += speed * dt;
			}
		}

		public void RefreshAnim(ref float[] floatData, ref bool[] boolData){
			bool isOn = boolData[boolIndex];
			// Stays true after a refresh that shook. On the first refresh after switching off,
			// this writes the rest pose once, and later refreshes return early.
			ref bool shaking = ref boolData[boolIndex+1];
			if(!isOn && !shaking)
				return;

			float curVal = floatData[floatIndex];



			// Maps the noise from about 0..1 to about -1..1, so each strength is roughly the peak
			// offset either way.
			float translationXNoise = Mathf.PerlinNoise(curVal, translationXSeedOffset) * 2f - 1f;
			float translationYNoise = Mathf.PerlinNoise(curVal, translationYSeedOffset) * 2f - 1f;
			float translationZNoise = Mathf.PerlinNoise(curVal, translationZSeedOffset) * 2f - 1f;
				
			float rotationXNoise = Mathf.PerlinNoise(curVal, rotationXSeedOffset) * 2f - 1f;
			float rotationYNoise = Mathf.PerlinNoise(curVal, rotationYSeedOffset) * 2f - 1f;
			float rotationZNoise = Mathf.PerlinNoise(curVal, rotationZSeedOffset) * 2f - 1f;
			

			//add that transformation as a a translation/rot off from our start offset and orientation
			Vector3 translation;
			translation.x = translationXNoise  * translationStrength.x;
			translation.y = translationYNoise  * translationStrength.y;
			translation.z = translationZNoise  * translationStrength.z;
			
			Quaternion rotation;
			if(isOn){
				rotation = Quaternion.Euler(
					rotationXNoise * rotationStrength.x,
					rotationYNoise * rotationStrength.y,
					rotationZNoise * rotationStrength.z
				);
			} else {
				translation.x = 0f;
				translation.y = 0f;
				translation.z = 0f;

				rotation.x = 0f;
				rotation.y = 0f;
				rotation.z = 0f;
				rotation.w = 1f;
			}


			//Apply translation to position
			if(animatedAxes == CurveAxes.NONE){ //common case, both are on, no need to mask or pull trnaslation
				xfm.localPosition = positionStart + translation;
			} else {
				// Axes named in animatedAxes keep their current position, so another animation can
				// drive them. The rest are pinned to positionStart.
				Vector3 animatedTranslation = xfm.localPosition;
				if((animatedAxes & CurveAxes.X) != CurveAxes.X)
					animatedTranslation.x = positionStart.x;

				if((animatedAxes & CurveAxes.Y) != CurveAxes.Y)
					animatedTranslation.y = positionStart.y;

				if((animatedAxes & CurveAxes.Z) != CurveAxes.Z)
					animatedTranslation.z = positionStart.z;


				xfm.localPosition = animatedTranslation + translation;
			}

			//Apply rotation
			if(animatedRotation){ //in this case, we keep the old local rotation, rotate it by the random rotation, then save that as the local rotation for the next frame
				xfm.localRotation = xfm.localRotation * rotation;
			} else { //here we don't take current local rotation in to account, just rotate from the original rotation. more common case
				xfm.localRotation = originalRotation * rotation;
			}

			//update bool indicating we have transformed something, using the flag to detect stopping, and just not transforming respectively
			shaking = isOn; //only actually shaking when we are ON
		}

		
		[SerializeField] private int matrixIndex = -1;

		public void RefreshAnim(Span<Matrix4x4> localDynamicMatrices, ref float[] floatData, ref bool[] boolData){
			bool isOn = boolData[boolIndex];
			ref bool shaking = ref boolData[boolIndex+1];
			// A negative matrixIndex means the piece has no matrix slot and is skipped.
			if((!isOn && !shaking) || matrixIndex < 0)
				return;
			

			float curVal = floatData[floatIndex];



			float translationXNoise = Mathf.PerlinNoise(curVal, translationXSeedOffset) * 2f - 1f;
			float translationYNoise = Mathf.PerlinNoise(curVal, translationYSeedOffset) * 2f - 1f;
			float translationZNoise = Mathf.PerlinNoise(curVal, translationZSeedOffset) * 2f - 1f;
				
			float rotationXNoise = Mathf.PerlinNoise(curVal, rotationXSeedOffset) * 2f - 1f;
			float rotationYNoise = Mathf.PerlinNoise(curVal, rotationYSeedOffset) * 2f - 1f;
			float rotationZNoise = Mathf.PerlinNoise(curVal, rotationZSeedOffset) * 2f - 1f;
			

			Vector3 translation;
			translation.x = translationXNoise  * translationStrength.x;
			translation.y = translationYNoise  * translationStrength.y;
			translation.z = translationZNoise  * translationStrength.z;
				
			Quaternion rotation;
			if(isOn){
				rotation = Quaternion.Euler(
					rotationXNoise * rotationStrength.x,
					rotationYNoise * rotationStrength.y,
					rotationZNoise * rotationStrength.z
				);
			} else {
				translation.x = 0f;
				translation.y = 0f;
				translation.z = 0f;

				rotation.x = 0f;
				rotation.y = 0f;
				rotation.z = 0f;
				rotation.w = 1f;
			}
			
			Vector3 worldPosition;
			if(animatedAxes == CurveAxes.NONE){ //common case, both are on, no need to mask or pull trnaslation
				worldPosition = positionStart + translation;
			} else {
				Vector3 animatedTranslation = xfm.localPosition;
				if((animatedAxes & CurveAxes.X) != CurveAxes.X)
					animatedTranslation.x = positionStart.x;

				if((animatedAxes & CurveAxes.Y) != CurveAxes.Y)
					animatedTranslation.y = positionStart.y;

				if((animatedAxes & CurveAxes.Z) != CurveAxes.Z)
					animatedTranslation.z = positionStart.z;


				worldPosition = animatedTranslation + translation;
			}

			if(animatedRotation){ //in this case, we keep the old local rotation, rotate it by the random rotation, then save that as the local rotation for the next frame
				localDynamicMatrices[matrixIndex] = localDynamicMatrices[matrixIndex] * WELVEREL_Utils.GetRotationMatrix(rotation);
			} else {
				WELVEREL_Utils.SetRotationAndScaleMatrix(
					ref localDynamicMatrices[matrixIndex],
					originalRotation * rotation,
					baseScale.x,
					baseScale.y,
					baseScale.z
				); 
			}
			WELVEREL_Utils.SetTranslationMatrix(ref localDynamicMatrices[matrixIndex], worldPosition);

			
			shaking = isOn; //only actually shaking when we are ON
		}
	}

	[System.Serializable]
	public class AnimTranslationData : BaseAnimData, IAnimImplementation {
		[SerializeField] private int matrixIndex = -1;


		public Transform xfm;
		
		public CurveAxes curvesUsed;

		public AnimationCurve xCurve;
		public AnimationCurve yCurve;
		public AnimationCurve zCurve;


		public override void CheckIsValid(){
			isValid = xfm != null && xfm;
		}
		

		public void RunAnim(float dt, bool isOn, ref float[] floatData, ref bool[] boolData){
			UpdateCycles(dt, isOn, ref floatData, ref boolData);
		}


		public void RefreshAnim(ref float[] floatData, ref bool[] boolData){
			GetValues(floatData, boolData, out float curCyclePos, out _, out bool isOn);

			//--Loop afer cyclePos is updated--\\
			if(loop == LoopType.PingPong){
				if(curCyclePos > cycleTime){
					curCyclePos = 2f * cycleTime - curCyclePos;
				}
			}

			Vector3 translation;

			//If we use a translation curve on all 3 axes, just enter it rather than getting and then setting
			if((CurveAxes.X|CurveAxes.Y|CurveAxes.Z) == curvesUsed){
				translation.x = 0f;
				translation.y = 0f;
				translation.z = 0f;
			} else { 
				 translation = xfm.localPosition;
			}


			if((curvesUsed & CurveAxes.X) != 0)
				translation.x = xCurve.Evaluate(curCyclePos);

			if((curvesUsed & CurveAxes.Y) != 0)
				translation.y = yCurve.Evaluate(curCyclePos);

			if((curvesUsed & CurveAxes.Z) != 0)
				translation.z = zCurve.Evaluate(curCyclePos);


			xfm.localPosition = translation;
		}

		public void RefreshAnim(Span<Matrix4x4> localDynamicMatrices, ref float[] floatData, ref bool[] boolData){
			// A negative matrixIndex means the piece has no matrix slot and is skipped.
			if(matrixIndex < 0)
				return;

			GetValues(floatData, boolData, out float curCyclePos, out _, out bool isOn);
			
			//--Loop afer cyclePos is updated--\\
			if(loop == LoopType.PingPong){
				// Same folding as the transform version, kept only in a local copy.
				if(curCyclePos > cycleTime){
					curCyclePos = 2f * cycleTime - curCyclePos;
				}
			}


			Vector3 translation;

			//If we use a translation curve on all 3 axes, just enter it rather than getting and then setting
			if((CurveAxes.X|CurveAxes.Y|CurveAxes.Z) == curvesUsed){
				translation.x = 0f;
				translation.y = 0f;
				translation.z = 0f;
			} else { 
				 translation = xfm.localPosition;
			}


			if((curvesUsed & CurveAxes.X) != 0)
				translation.x = xCurve.Evaluate(curCyclePos);

			if((curvesUsed & CurveAxes.Y) != 0)
				translation.y = yCurve.Evaluate(curCyclePos);

			if((curvesUsed & CurveAxes.Z) != 0)
				translation.z = zCurve.Evaluate(curCyclePos);


			WELVEREL_Utils.SetTranslationMatrix(ref localDynamicMatrices[matrixIndex], translation);
		}
	}
}
