/*
 * Simulates a particle that swings on a hinge around this transform and can aim a graphic at it.
 * Each Execute integrates velocity with damping and scaled gravity, and can pull the particle
 * toward its rest point. It then projects the particle back onto a circle of radius distanceLimit,
 * in the plane of the rotation axis, clamped between two angle limits, and rebuilds velocity from
 * the constrained move. Update runs Execute every frame unless ManualExecution is set, in which
 * case the caller must invoke it. Start first places the particle at rest.
 */
using UnityEngine;

public class CustomWaggleJoint : MonoBehaviour
{
    public bool useSpring;
    public float damping;

    [Header("Gizmo Options")]
    public bool debugGizmos = false;
    public bool showRotationExtremes = false;
    public bool showRotationDirectionArrows = false;

    private Vector3 particlePos;
    private Vector3 particleVel;

    private bool leftCatchState;
    private bool rightCatchState;

    public float distanceLimit = 0.25f;
    public float angleLimitLeft = 45f;
    public float angleLimitRight = 45f;
    public float gravityScale = 1.0f;
    public float springApproachRate = 0.95f;

    public float onHitLimitCooldown = 0.05f;

    public Vector3 waggleAxis = Vector3.up;
    public Vector3 rotationAxis = Vector3.up;

    public Transform hingeGraphic;
    public Vector3 hingeGraphicRotationOffset;
    public bool invertWaggleAxis;
    public bool ManualExecution;

    float lastTouchTime = float.MinValue;

    // World-space waggle direction, mirrored when invertWaggleAxis is set.
    private Vector3 EffectiveWaggleDir()
    {
        return transform.TransformDirection(invertWaggleAxis ? -waggleAxis : waggleAxis);
    }

    /// <summary>
    /// Swaps which limit bounds the positive side when the waggle direction is mirrored. For
    /// example, left 30 and right 60 give -60 to 30 normally and -30 to 60 when inverted.
    /// </summary>
    private void GetEffectiveAngleLimits(out float effectiveAngleMin, out float effectiveAngleMax)
    {
        if (invertWaggleAxis)
        {
            effectiveAngleMin = -angleLimitLeft;
            effectiveAngleMax = angleLimitRight;
        }
        else
        {
            effectiveAngleMin = -angleLimitRight;
            effectiveAngleMax = angleLimitLeft;
        }
    }

    //Resets things so that it can be put back to good use
    public void ResetParticlePos()
    {
        particlePos = transform.position + EffectiveWaggleDir() * distanceLimit;
        particleVel = Vector3.zero;
    }

    void OnHitLimit(float angularVelocity)
    {
    }

    public void Execute()
    {
        float dT = Time.deltaTime;

        //Cache some positions that we will need to interact with
        Transform selfTransform = transform;

        Vector3 effectiveGravity = Physics.gravity * gravityScale;

        Vector3 oldParticlePos = particlePos;

        // Damping is a fraction lost per second, independent of frame rate: damping 0.5 keeps half
        // the velocity after one second. Gravity is then added as an acceleration.
        Vector3 newVelocity = particleVel * Mathf.Pow(1f - damping, dT) + effectiveGravity * dT;

        Vector3 newPos = oldParticlePos + newVelocity * dT;

        Vector3 rotationAxisWorldSpace = selfTransform.TransformDirection(rotationAxis.normalized);

        Vector3 waggleDirWorldSpace = EffectiveWaggleDir();

        Vector3 selfPosition = selfTransform.position;

        if (useSpring)
        {
            // The blend factor is also independent of frame rate: with rate 0.95, about 95 percent
            // of the gap to the rest point closes over one second.
            newPos = Vector3.Lerp(newPos, selfPosition + waggleDirWorldSpace * distanceLimit, 1f - Mathf.Pow(1f - springApproachRate, dT));
        }

        //Constrain to plausible values
        GetEffectiveAngleLimits(out float effectiveAngleMin, out float effectiveAngleMax);

        particlePos = ProjectOnHinge(
            newPos,
            selfPosition,
            rotationAxisWorldSpace,
            waggleDirWorldSpace,
            distanceLimit,
            effectiveAngleMin,
            effectiveAngleMax
        );

        // Velocity comes from the constrained move, so motion stopped by the limits is lost. A
        // paused frame (dT 0) keeps the velocity it had.
        if (dT > 0f)
            particleVel = (particlePos - oldParticlePos) / dT;

        if (hingeGraphic != null)
        {
            // Points the graphic's forward axis at the particle with the rotation axis as up, then
            // applies the fixed offset.
            hingeGraphic.rotation = Quaternion.LookRotation(particlePos - selfTransform.position, rotationAxisWorldSpace) * Quaternion.Euler(hingeGraphicRotationOffset);
        }
    }

    Vector3 ProjectOnHinge(
        Vector3 point,
        Vector3 hingePivot,
        Vector3 hingeAxis,
        Vector3 hingeDirection,
        float distanceLimit,
        float angleMin,
        float angleMax
    )
    {
        // Only the angle about the hinge axis is kept. The point's distance and its component
        // along the axis are dropped, so the result lies on the circle.
        float angle = ToHingeAngle(point, hingePivot, hingeAxis, hingeDirection);
        angle = Mathf.Clamp(angle, angleMin, angleMax);
        Vector3 newDirection = Quaternion.AngleAxis(angle, hingeAxis) * hingeDirection;
        return newDirection * distanceLimit + hingePivot;
    }

    float ToHingeAngle(Vector3 point, Vector3 hingePivot, Vector3 hingeAxis, Vector3 hingeDirection)
    {
        Vector3 direction = point - hingePivot;
        Vector3 projected = Vector3.ProjectOnPlane(direction, hingeAxis).normalized;

        return SignedAngle(hingeDirection, projected, hingeAxis);
    }

    float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
    {
        float unsignedAngle = Vector3.Angle(from, to);
        // Vector3.Angle is unsigned, so the sign comes from which way the cross product points
        // along the axis.
        return unsignedAngle * Mathf.Sign(Vector3.Dot(axis, Vector3.Cross(from, to)));
    }




    // Use this for initialization
    void Start()
    {
        ResetParticlePos();
    }


    // Update is called once per frame
    void Update()
    {
        if(ManualExecution)
            return;
        Execute();
    }



}
