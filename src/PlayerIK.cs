/*
 * Routes scripted hand and foot placement onto a FullBodyBipedIK solver and also exposes the
 * AimIK, LimbIK and SecondHandOnGun components. Each effector is driven by a target transform plus
 * a position weight and a rotation weight. Start clears all four effectors. Afterwards other code
 * calls SetEffector to pin a limb to a transform and EffectorInUse to ask whether a limb is
 * already weighted or already bound to a given transform.
 */
using RootMotion.Demos;
using RootMotion.FinalIK;
using UnityEngine;

public class PlayerIK : MonoBehaviour
{
    [SerializeField]
    private AimIK _aimIK;

    [SerializeField]
    private LimbIK _limbIK;

    [SerializeField]
    private SecondHandOnGun _secondHandOnGun;

    [SerializeField]
    private FullBodyBipedIK ikSystem;

    public AimIK aimIK => _aimIK;
    public LimbIK limbIK => _limbIK;
    public SecondHandOnGun secondHandOnGun => _secondHandOnGun;

    /// <summary>
    /// These read through ikSystem on every access, so ikSystem must be assigned before Start runs
    /// or the first SetEffector call throws.
    /// </summary>
    private IKEffector rightHand => ikSystem.solver.rightHandEffector;
    private IKEffector leftHand => ikSystem.solver.leftHandEffector;
    private IKEffector rightFoot => ikSystem.solver.rightFootEffector;
    private IKEffector leftFoot => ikSystem.solver.leftFootEffector;

    /// <summary>
    /// Resets every effector to no target and zero weights, so the solver leaves the limbs where
    /// the animation puts them until SetEffector is called with nonzero weights.
    /// </summary>
    private void Start()
    {
        SetEffector(null, Effector.LeftHand, 0f, 0f);
        SetEffector(null, Effector.RightHand, 0f, 0f);
        SetEffector(null, Effector.LeftFoot, 0f, 0f);
        SetEffector(null, Effector.RightFoot, 0f, 0f);
    }

    /// <summary>
    /// Target and both weights are written together, so passing null with 0f, 0f fully releases a
    /// limb. A value outside the four enum members matches no case and changes nothing.
    /// </summary>
    public void SetEffector(Transform parent, Effector effector, float positionWeight, float rotationWeight)
    {
        switch (effector)
        {
            case Effector.LeftHand:
                leftHand.target = parent;
                leftHand.positionWeight = positionWeight;
                leftHand.rotationWeight = rotationWeight;
                break;
            case Effector.RightHand:
                rightHand.target = parent;
                rightHand.positionWeight = positionWeight;
                rightHand.rotationWeight = rotationWeight;
                break;
            case Effector.LeftFoot:
                leftFoot.target = parent;
                leftFoot.positionWeight = positionWeight;
                leftFoot.rotationWeight = rotationWeight;
                break;
            case Effector.RightFoot:
                rightFoot.target = parent;
                rightFoot.positionWeight = positionWeight;
                rightFoot.rotationWeight = rotationWeight;
                break;
        }
    }

    /// <summary>
    /// Checks weights only, not the target. For example, positionWeight 0 and rotationWeight 0.5
    /// returns true even with a null target.
    /// </summary>
    public bool EffectorInUse(Effector effector)
    {
        switch (effector)
        {
            case Effector.LeftHand:
                return ikSystem.solver.leftHandEffector.positionWeight != 0f || ikSystem.solver.leftHandEffector.rotationWeight != 0f;
            case Effector.RightHand:
                return ikSystem.solver.rightHandEffector.positionWeight != 0f || ikSystem.solver.rightHandEffector.rotationWeight != 0f;
            case Effector.LeftFoot:
                return ikSystem.solver.leftFootEffector.positionWeight != 0f || ikSystem.solver.leftFootEffector.rotationWeight != 0f;
            case Effector.RightFoot:
                return ikSystem.solver.rightFootEffector.positionWeight != 0f || ikSystem.solver.rightFootEffector.rotationWeight != 0f;
            default:
                return false;
        }
    }

    /// <summary>
    /// Compares the target only and ignores the weights. Passing null returns true for any effector
    /// without a target, including every effector after Start.
    /// </summary>
    public bool EffectorInUse(Effector effector, Transform parent)
    {
        switch (effector)
        {
            case Effector.LeftHand:
                return ikSystem.solver.leftHandEffector.target == parent;
            case Effector.RightHand:
                return ikSystem.solver.rightHandEffector.target == parent;
            case Effector.LeftFoot:
                return ikSystem.solver.leftFootEffector.target == parent;
            case Effector.RightFoot:
                return ikSystem.solver.rightFootEffector.target == parent;
            default:
                return false;
        }
    }

    /// <summary>
    /// Unity serializes enum fields by their integer value, so reordering these members would remap
    /// any saved Effector values.
    /// </summary>
    public enum Effector
    {
        RightHand,
        LeftHand,
        RightFoot,
        LeftFoot
    }
}
