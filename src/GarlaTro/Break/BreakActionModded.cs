/*
 * Break-action weapon that fuses the barrel to the frame while latched and restores a physical
 * hinge when it opens. Awake records the hinge rigidbody and joint settings, plus the barrel's
 * pose relative to the weapon. WeldBarrel destroys the joint and rigidbody and reparents the
 * barrel to the weapon. SeparateBarrel rebuilds both from the cached values and points the
 * foregrip at them. FVRFixedUpdate decides when to switch, and FVRUpdate finishes each weld by
 * snapping the barrel to its recorded pose.
 */
using UnityEngine;
using FistVR;

namespace GarlaTro.Break
{
    public class BreakActionModded : BreakActionWeapon
    {
        private GameObject m_hingeGO;
        private Transform m_hingeOriginalParent;

        private Rigidbody m_hingeRB;

        private float m_cachedMass;
        private float m_cachedDrag;
        private float m_cachedAngularDrag;
        private bool  m_cachedUseGravity;
        private RigidbodyInterpolation m_cachedInterpolation;
        private CollisionDetectionMode m_cachedCollisionDetection;
        private RigidbodyConstraints   m_cachedConstraints;
        private Vector3 m_cachedAxis;
        private Vector3 m_cachedAnchor;
        private Vector3 m_cachedConnectedAnchor;
        private Rigidbody m_cachedConnectedBody;
        private JointLimits m_cachedLimits;
        private bool m_cachedUseSpring;
        private JointSpring m_cachedSpring;
        private bool m_cachedUseMotor;
        private JointMotor m_cachedMotor;

        private bool m_initialized;

        private FVRShotgunForegrip m_foregrip;

        private Vector3 m_weldedLocalPos;
        private Quaternion m_weldedLocalRot;
        private bool m_needsPreciseSnap;

        public override void Awake()
        {
            base.Awake();

            if (Hinge == null)
                return;

            m_hingeGO = Hinge.gameObject;
            m_hingeRB = m_hingeGO.GetComponent<Rigidbody>();
            m_hingeOriginalParent = m_hingeGO.transform.parent;

            m_cachedMass = m_hingeRB.mass;
            m_cachedDrag = m_hingeRB.drag;
            m_cachedAngularDrag = m_hingeRB.angularDrag;
            m_cachedUseGravity = m_hingeRB.useGravity;
            m_cachedInterpolation = m_hingeRB.interpolation;
            m_cachedCollisionDetection = m_hingeRB.collisionDetectionMode;
            m_cachedConstraints = m_hingeRB.constraints;

            m_cachedAxis = Hinge.axis;
            m_cachedAnchor = Hinge.anchor;
            m_cachedConnectedAnchor = Hinge.connectedAnchor;
            m_cachedConnectedBody = Hinge.connectedBody;
            m_cachedLimits = Hinge.limits;
            m_cachedUseSpring = Hinge.useSpring;
            m_cachedSpring = Hinge.spring;
            m_cachedUseMotor = Hinge.useMotor;
            m_cachedMotor = Hinge.motor;

            // This pose, taken at Awake in the weapon's local space, is the one every later weld
            // snaps back to.
            m_weldedLocalPos = transform.InverseTransformPoint(m_hingeGO.transform.position);
            m_weldedLocalRot = Quaternion.Inverse(transform.rotation) * m_hingeGO.transform.rotation;

            m_foregrip = m_hingeGO.GetComponentInChildren<FVRShotgunForegrip>(true);
        }

        private void WeldBarrel()
        {
            if (m_hingeGO == null)
                return;

            if (m_hingeRB != null)
            {
                m_hingeRB.velocity = Vector3.zero;
                m_hingeRB.angularVelocity = Vector3.zero;
            }

            if (Hinge != null)
            {
                // Hinge is set to null right away because Destroy only takes effect at the end of
                // the frame, and this class tests Hinge for null to tell a welded barrel from a
                // hinged one.
                Destroy(Hinge);
                Hinge = null;
            }

            // The barrel is first reset to m_foreStartPos with zero local rotation under its
            // current parent. It is then reparented, keeping that world pose.
            m_hingeGO.transform.localPosition = m_foreStartPos;
            m_hingeGO.transform.localEulerAngles = Vector3.zero;

            if (m_hingeRB != null)
            {
                Destroy(m_hingeRB);
                m_hingeRB = null;
            }

            m_hingeGO.transform.SetParent(transform, true);
            m_needsPreciseSnap = true;
        }

        private void SeparateBarrel()
        {
            if (m_hingeGO == null)
                return;

            m_hingeGO.transform.SetParent(m_hingeOriginalParent, true);

            m_hingeRB = m_hingeGO.AddComponent<Rigidbody>();
            m_hingeRB.mass = m_cachedMass;
            m_hingeRB.drag = m_cachedDrag;
            m_hingeRB.angularDrag = m_cachedAngularDrag;
            m_hingeRB.useGravity = m_cachedUseGravity;
            m_hingeRB.interpolation = m_cachedInterpolation;
            m_hingeRB.collisionDetectionMode = m_cachedCollisionDetection;
            m_hingeRB.constraints = m_cachedConstraints;
            m_hingeRB.velocity = Vector3.zero;
            m_hingeRB.angularVelocity = Vector3.zero;

            var newHinge = m_hingeGO.AddComponent<HingeJoint>();
            newHinge.axis = m_cachedAxis;
            newHinge.anchor = m_cachedAnchor;
            // Auto configuration is off so the cached connected anchor is used as stored and is
            // not recomputed from the current pose.
            newHinge.autoConfigureConnectedAnchor = false;
            newHinge.connectedAnchor = m_cachedConnectedAnchor;
            newHinge.connectedBody = m_cachedConnectedBody;
            newHinge.useLimits = true;
            var bl = m_cachedLimits;
            // Only the upper limit is replaced, with the weapon's HingeLimit. The other cached
            // limit values carry over, and limits are always on.
            bl.max = HingeLimit;
            newHinge.limits = bl;
            newHinge.useSpring = m_cachedUseSpring;
            if (m_cachedUseSpring)
                newHinge.spring = m_cachedSpring;
            newHinge.useMotor = m_cachedUseMotor;
            if (m_cachedUseMotor)
                newHinge.motor = m_cachedMotor;

            Hinge = newHinge;

            // The foregrip still refers to the destroyed joint and rigidbody, so it is pointed at
            // the new ones.
            if (m_foregrip != null)
            {
                m_foregrip.Hinge = newHinge;
                m_foregrip.RB = m_hingeRB;
            }
        }

        public override void FVRFixedUpdate()
        {
            if (!m_initialized)
            {
                // On the first physics step, a weapon that starts latched welds its barrel.
                m_initialized = true;
                if (m_isLatched)
                    WeldBarrel();
            }

            // Unlatching is detected before the base step. A latch rotation beyond 5 in either
            // direction, or an external unlatch, rebuilds the hinge of a welded barrel.
            if (m_isLatched && Hinge == null && (Mathf.Abs(m_latchRot) > 5 || m_isExternallyUnlatched))
                SeparateBarrel();

            // With no hinge, the latch state is forced shut so the base logic treats the barrel as
            // closed.
            if (Hinge == null)
            {
                m_isLatched = true;
                m_latchRot = 0;
                m_isExternallyUnlatched = false;
                IsLatchHeldOpen = false;
            }

            // Going from unlatched to latched across the base step means the barrel just closed,
            // so it is welded again.
            bool wasLatched = m_isLatched;
            base.FVRFixedUpdate();

            if (!wasLatched && m_isLatched)
                WeldBarrel();
        }

        public override void FVRUpdate()
        {
            // Runs once after each weld and replaces the WeldBarrel pose with the exact pose
            // recorded at Awake.
            if (m_needsPreciseSnap && m_hingeGO != null)
            {
                m_hingeGO.transform.localPosition = m_weldedLocalPos;
                m_hingeGO.transform.localRotation = m_weldedLocalRot;
                m_needsPreciseSnap = false;
            }

            base.FVRUpdate();
        }
    }
}
