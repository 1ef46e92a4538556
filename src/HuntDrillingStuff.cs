using UnityEngine;

public class FireLightFlicker : MonoBehaviour
{
    public Light Light;
    public float BaseIntensity = 1f;
    public float FlickerMin = 1f;
    public float FlickerMax = 1f;
    public float FlickerSpeed = 1f;

    private float noiseOffset;

    /// <summary>
    /// Awake is where each light gets its random noise offset, so several fire lights don't flicker
    /// in step.
    /// </summary>
    private void Awake()
    {
        if (Light == null)
            Light = GetComponent<Light>();

        noiseOffset = Random.value * 1000f;
    }

    private void Update()
    {
        if (Light == null) return;

        // PerlinNoise gives about 0..1, so intensity stays near BaseIntensity times a value
        // between FlickerMin and FlickerMax. With the defaults of 1 there is no flicker.
        float t = Mathf.PerlinNoise((Time.time * FlickerSpeed) + noiseOffset, 0f);
        Light.intensity = BaseIntensity * Mathf.Lerp(FlickerMin, FlickerMax, t);
    }
}

/// <summary>
/// A pendulum lace driven by its own gravity and the motion of its parent, stopped by colliders and
/// capped at maxDeviationAngle from its rest direction.
/// </summary>
public class GunStockLace : MonoBehaviour
{
    public float length = 0.5f;

    public float gravity = 9.81f;

    public float damping = 0.05f;

    public float maxDeviationAngle = 45f;

    public LayerMask collisionMask;

    public bool showGizmos = false;

    private Vector3 pendulumDirection;
    private Vector3 angularVelocity;
    private Quaternion baseRotation;
    private Vector3 restDirection;
    private Vector3 previousPosition;

    void Start()
    {
        // The rest direction is fixed from the pose at spawn, so later rotation of the stock
        // doesn't move it.
        baseRotation = transform.rotation;

        // Define the plain straight-down reference relative to spawn alignment
        restDirection = baseRotation * -Vector3.up;
        pendulumDirection = restDirection;

        previousPosition = transform.position;
    }

    void FixedUpdate()
    {
        // Track linear displacement of the actual parent
        Vector3 displacement = transform.position - previousPosition;
        previousPosition = transform.position;
        float dt = Time.fixedDeltaTime;

        // 1. Calculate natural pendulum gravity torque
        Vector3 gravityTorque = Vector3.Cross(pendulumDirection.normalized, Vector3.down) * (gravity / length);

        // 2. Account for the parent's movement
        // Displacement is converted back into an acceleration using Time.fixedDeltaTime. The lace
        // feels it backwards, and like gravity it turns the lace about the cross with its direction.
        Vector3 parentMotionTorque = Vector3.Cross(pendulumDirection.normalized, -(displacement * 10f) / dt) / length;

        // Apply targeted angular acceleration impulses
        angularVelocity += (gravityTorque + parentMotionTorque) * dt;

        // Fluid tracking drag to release kinetic overshoot over time
        angularVelocity *= Mathf.Clamp01(1f - (damping * dt));

        // Rotate the end point lace target
        Quaternion deltaRotation = Quaternion.Euler(angularVelocity * dt * Mathf.Rad2Deg);
        // angularVelocity is in rad/s. A speed of 2 rad/s at dt 0.02 turns the lace by 0.04 rad,
        // about 2.3 degrees, in one step.
        pendulumDirection = deltaRotation * pendulumDirection;

        // Run mechanical collision and axis restriction passes
        HandleCollisionLimits();
        ClampToMaxAngle();

        // Turn the spawn pose by the swing away from the rest direction
        transform.rotation = Quaternion.FromToRotation(restDirection, pendulumDirection) * baseRotation;
    }

    void HandleCollisionLimits()
    {
        RaycastHit hit;
        // Only a hit within the lace length counts. The lace is projected onto the surface, and
        // the velocity part along the normal is removed.
        if (Physics.Raycast(transform.position, pendulumDirection, out hit, length, collisionMask))
        {
            Vector3 normal = hit.normal;
            Vector3 tangent = Vector3.ProjectOnPlane(pendulumDirection, normal).normalized;

            float deviation = Vector3.Angle(pendulumDirection, tangent);
            pendulumDirection = Vector3.RotateTowards(pendulumDirection, tangent, deviation * Mathf.Deg2Rad, 0f);

            angularVelocity = Vector3.ProjectOnPlane(angularVelocity, normal);
        }
    }

    void ClampToMaxAngle()
    {
        float angleFromRest = Vector3.Angle(restDirection, pendulumDirection);
        if (angleFromRest > maxDeviationAngle)
        {
            pendulumDirection = Vector3.RotateTowards(
                restDirection,
                pendulumDirection,
                maxDeviationAngle * Mathf.Deg2Rad,
                0f
            );

            // Velocity is halved at the clamp so the lace loses energy at the limit instead of
            // pressing against it.
            angularVelocity *= 0.5f;
        }
    }

    void OnDrawGizmos()
    {
        if (!showGizmos) return;
        Gizmos.color = Color.yellow;
        Vector3 endPoint = transform.position + pendulumDirection * length;
        Gizmos.DrawLine(transform.position, endPoint);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(endPoint, 0.02f);
    }
}
