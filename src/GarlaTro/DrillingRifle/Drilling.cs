/*
 * Extends the break-action weapon with an extra chamber fired from its own muzzle, a user toggle
 * between rifle and shotgun modes, and a barrel that is rigidly parented to the weapon while
 * closed. Mode changes swap RoundType and move the sight and selector transforms, and in shotgun
 * mode UpdateInteraction reads the trigger itself and fires the extra chamber before the base
 * handler runs. While latched, the barrel's Rigidbody and HingeJoint are destroyed and later
 * rebuilt from values cached in Awake: FVRFixedUpdate decides when to weld or separate, and
 * FVRUpdate applies the welded pose a frame later. Each update also drops hovers and chambered
 * rounds that don't match a chamber's type, and narrows FChambers to the type in a hovered
 * quickbelt slot, keeping the full set in m_allChambers for restoring. The mode persists through
 * the flag dictionary under the DrillingMode key.
 */
using FistVR;
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

namespace GarlaTro.DrillingRifle
{
    public class Drilling : BreakActionWeapon
    {
        [Header("Drilling Additions")]
        public FVRFireArmChamber ShotgunChamber;
        /// <summary>
        /// Returned by GetMuzzle in shotgun mode; when unset, the base muzzle is used even for the
        /// shotgun shot.
        /// </summary>
        public Transform ShotgunMuzzle;
        public Transform RifleSight;

        [Header("Switch Transform")]
        public Transform SwitchTransform;
        /// <summary>
        /// Local positions the selector takes in each mode, applied by UpdateSwitchTransform.
        /// </summary>
        public Vector3 SwitchPosition_Rifle;
        public Vector3 SwitchPosition_Shotgun;
        /// <summary>
        /// Euler angles applied as the sight's local rotation by UpdateRifleSight; by default the
        /// shotgun pose tips the sight 90 degrees about X.
        /// </summary>
        public Vector3 RifleSightRotation_Rifle = Vector3.zero;
        public Vector3 RifleSightRotation_Shotgun = new Vector3(90f, 0f, 0f);

        [Header("Shotgun Trigger")]
        public Transform ShotgunTrigger;
        public float ShotgunTriggerUnpulled = 0f;
        /// <summary>
        /// Trigger pose at full pull; UpdateInteraction lerps from ShotgunTriggerUnpulled to this
        /// by the trigger value, e.g. 0 to 20 at a 0.5 pull gives 10, read as degrees or as a local
        /// offset depending on ShotgunTriggerInterpStyle.
        /// </summary>
        public float ShotgunTriggerPulled;
        /// <summary>
        /// Cast to int, this picks which Vector3 component of the trigger's local euler angles or
        /// local position is overwritten.
        /// </summary>
        public FVRPhysicalObject.Axis ShotgunTriggerAxis = FVRPhysicalObject.Axis.X;
        public FVRPhysicalObject.InterpStyle ShotgunTriggerInterpStyle = FVRPhysicalObject.InterpStyle.Rotation;
        /// <summary>
        /// Only drives the visual trigger; firing reads m_triggerFloat.
        /// </summary>
        private float m_shotgunTriggerFloat;

        [Header("Shotgun Effects")]
        public int ShotgunMuzzleFireIndex = 0;
        public int ShotgunMuzzleSmokeIndex = 1;
        public int ShotgunGasOutIndex = 2;

        [Header("Ammo Type Configuration")]
        public FireArmRoundType ShotgunRoundType = (FireArmRoundType)21;

        [Header("Recoil Profile (Shotgun)")]
        public FVRFireArmRecoilProfile ShotgunRecoilProfile;

        public enum FireMode { Rifle, Shotgun }
        private FireMode currentMode = FireMode.Rifle;

        /// <summary>
        /// RoundType before any mode change; the flag lets whichever of Awake and
        /// ConfigureFromFlagDic runs first capture it, so a later call can't record the shotgun
        /// type as the original.
        /// </summary>
        private FireArmRoundType m_originalRoundType;
        private bool m_hasInitializedRoundTypes = false;

        /// <summary>
        /// Separate from the base hammers: cocked when the action opens or by
        /// SyncShotgunHammerWithBase, cleared by every shotgun trigger pull, live or dry.
        /// </summary>
        private bool m_isShotgunHammerCocked = false;
        /// <summary>
        /// Edge flags for FVRFixedUpdate: the first makes cocking happen once per opening, the
        /// second marks that the spent shotgun shell was handled for this opening; both reset when
        /// latched.
        /// </summary>
        private bool m_wasUnlatchedLastFrame = false;
        private bool m_hasEjectedShell = false;

        /// <summary>
        /// Static, so the reflection lookup of the base's private m_EjectsOnOpen is shared by all
        /// instances and done once.
        /// </summary>
        private static FieldInfo m_ejectsOnOpenField;

        /// <summary>
        /// RoundType to return to when quickbelt filtering stops.
        /// </summary>
        private FireArmRoundType m_savedRoundType;

        /// <summary>
        /// Every chamber the weapon owns, including ShotgunChamber; FChambers may be narrowed to a
        /// subset while filtering, so ownership checks use this list.
        /// </summary>
        private List<FVRFireArmChamber> m_allChambers = new List<FVRFireArmChamber>();
        private bool m_isFilteringChambers = false;
        /// <summary>
        /// Type last filtered for; null when not filtering.
        /// </summary>
        private FireArmRoundType? m_lastFilteredType = null;

        /// <summary>
        /// Barrel object and its original parent, captured in Awake so the barrel can be parented
        /// to the weapon while welded and returned afterwards.
        /// </summary>
        private GameObject m_hingeGO;
        private Transform m_hingeOriginalParent;
        private Rigidbody m_hingeRB;
        private FVRShotgunForegrip m_foregrip;
        /// <summary>
        /// Rigidbody and HingeJoint settings cached in Awake; SeparateBarrel rebuilds both
        /// components from these because WeldBarrel destroys them.
        /// </summary>
        private float m_cachedMass, m_cachedDrag, m_cachedAngularDrag;
        private bool m_cachedUseGravity;
        private RigidbodyInterpolation m_cachedInterpolation;
        private CollisionDetectionMode m_cachedCollisionDetection;
        private RigidbodyConstraints m_cachedConstraints;
        private Vector3 m_cachedAxis, m_cachedAnchor, m_cachedConnectedAnchor;
        private Rigidbody m_cachedConnectedBody;
        private JointLimits m_cachedLimits;
        private bool m_cachedUseSpring;
        private JointSpring m_cachedSpring;
        private bool m_cachedUseMotor;
        private JointMotor m_cachedMotor;
        /// <summary>
        /// Barrel pose relative to the weapon root as measured in Awake, applied by FVRUpdate after
        /// each weld.
        /// </summary>
        private Vector3 m_weldedLocalPos;
        private Quaternion m_weldedLocalRot;
        /// <summary>
        /// Set by WeldBarrel, consumed once by FVRUpdate.
        /// </summary>
        private bool m_needsPreciseSnap;
        /// <summary>
        /// False until the first FVRFixedUpdate, which welds the barrel if the weapon starts
        /// latched.
        /// </summary>
        private bool m_initialized;

        public FireMode CurrentMode
        {
            get => currentMode;
            // Every assignment refreshes sight and selector and clears m_hasTriggeredUpSinceBegin,
            // so in shotgun mode a trigger already held at the switch reads as zero until a
            // TriggerUp; HasTriggerReset is set so the next full pull after release can fire.
            private set
            {
                currentMode = value;
                UpdateRifleSight();
                UpdateSwitchTransform();
                m_hasTriggeredUpSinceBegin = false;
                HasTriggerReset = true;
            }
        }

        public override void Awake()
        {
            // Guarded so that if ConfigureFromFlagDic ran first and already switched RoundType,
            // the original captured there is not overwritten here.
            if (!m_hasInitializedRoundTypes)
            {
                m_originalRoundType = RoundType;
                m_hasInitializedRoundTypes = true;
            }

            base.Awake();

            if (ShotgunChamber != null)
            {
                ShotgunChamber.Firearm = this;
                ShotgunChamber.IsAccessible = false;
                ShotgunChamber.RoundType = ShotgunRoundType;

                // The Contains check stops a duplicate entry if FChambers already holds the
                // shotgun chamber.
                if (!FChambers.Contains(ShotgunChamber))
                    FChambers.Add(ShotgunChamber);
            }

            // Snapshot of the full chamber set, taken after the shotgun chamber is added, which
            // RestoreAllChambers copies back into FChambers.
            m_allChambers.Clear();
            m_allChambers.AddRange(FChambers);

            // Cache barrel geometry
            if (Hinge != null)
            {
                m_hingeGO = Hinge.gameObject;
                m_hingeRB = m_hingeGO.GetComponent<Rigidbody>();
                m_hingeOriginalParent = m_hingeGO.transform.parent;

                if (m_hingeRB != null)
                {
                    m_cachedMass = m_hingeRB.mass;
                    m_cachedDrag = m_hingeRB.drag;
                    m_cachedAngularDrag = m_hingeRB.angularDrag;
                    m_cachedUseGravity = m_hingeRB.useGravity;
                    m_cachedInterpolation = m_hingeRB.interpolation;
                    m_cachedCollisionDetection = m_hingeRB.collisionDetectionMode;
                    m_cachedConstraints = m_hingeRB.constraints;
                }

                m_cachedAxis = Hinge.axis;
                m_cachedAnchor = Hinge.anchor;
                m_cachedConnectedAnchor = Hinge.connectedAnchor;
                m_cachedConnectedBody = Hinge.connectedBody;
                m_cachedLimits = Hinge.limits;
                m_cachedUseSpring = Hinge.useSpring;
                m_cachedSpring = Hinge.spring;
                m_cachedUseMotor = Hinge.useMotor;
                m_cachedMotor = Hinge.motor;

                // Barrel pose in the weapon root's space, via InverseTransformPoint and the
                // inverse root rotation times the barrel rotation; these are the local values it
                // should have once parented to transform.
                m_weldedLocalPos = transform.InverseTransformPoint(m_hingeGO.transform.position);
                m_weldedLocalRot = Quaternion.Inverse(transform.rotation) * m_hingeGO.transform.rotation;

                // Searched with inactive children included; SeparateBarrel points this foregrip at
                // the rebuilt joint and Rigidbody.
                m_foregrip = m_hingeGO.GetComponentInChildren<FVRShotgunForegrip>(true);
            }

            // Stays null if the field isn't found, and GetBaseEjectsOnOpen then treats ejection as
            // enabled.
            if (m_ejectsOnOpenField == null)
                m_ejectsOnOpenField = typeof(BreakActionWeapon).GetField(
                    "m_EjectsOnOpen",
                    BindingFlags.Instance | BindingFlags.NonPublic);

            // Same refresh as the CurrentMode setter, applied directly so sight and selector match
            // the current mode from the start.
            UpdateRifleSight();
            UpdateSwitchTransform();
            m_hasTriggeredUpSinceBegin = false;
            HasTriggerReset = true;
        }

        /// <summary>
        /// Turns the barrel into a plain child of the weapon: joint and Rigidbody are destroyed,
        /// the barrel is parented to transform, and the exact local pose is applied in the next
        /// FVRUpdate. Does nothing if no barrel was cached in Awake.
        /// </summary>
        private void WeldBarrel()
        {
            if (m_hingeGO == null) return;

            if (m_hingeRB != null)
            {
                // Kill motion BEFORE destroying the joint so we don't inherit any torque we
                // might have accumulated while attached.
                m_hingeRB.velocity = Vector3.zero;
                m_hingeRB.angularVelocity = Vector3.zero;
            }

            if (Hinge != null)
            {
                // Hinge is nulled at once because Destroy is deferred to frame end, and
                // FVRFixedUpdate uses Hinge == null to mean welded.
                UnityEngine.Object.Destroy(Hinge);
                Hinge = null;
            }

            // Resets the barrel's local pose under its current parent; SetParent with true then
            // keeps the resulting world pose until the FVRUpdate snap replaces it.
            m_hingeGO.transform.localPosition = m_foreStartPos;
            m_hingeGO.transform.localEulerAngles = Vector3.zero;

            if (m_hingeRB != null)
            {
                UnityEngine.Object.Destroy(m_hingeRB);
                m_hingeRB = null;
            }

            m_hingeGO.transform.SetParent(transform, true);
            m_needsPreciseSnap = true;
        }

        /// <summary>
        /// Reverse of WeldBarrel: returns the barrel to its original parent keeping its world pose,
        /// then adds a Rigidbody and HingeJoint with the cached settings and zero initial velocity.
        /// </summary>
        private void SeparateBarrel()
        {
            // Rebuild the Rigidbody + HingeJoint from the cached values.
            if (m_hingeGO == null) return;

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

            HingeJoint newHinge = m_hingeGO.AddComponent<HingeJoint>();
            newHinge.axis = m_cachedAxis;
            newHinge.anchor = m_cachedAnchor;
            // Auto-configuration is off so the cached connectedAnchor is used as given rather than
            // recomputed from the current pose.
            newHinge.autoConfigureConnectedAnchor = false;
            newHinge.connectedAnchor = m_cachedConnectedAnchor;
            newHinge.connectedBody = m_cachedConnectedBody;

            // Limits are always enabled and the cached upper limit is replaced by HingeLimit, so
            // the current HingeLimit applies to the rebuilt joint.
            newHinge.useLimits = true;
            JointLimits jl = m_cachedLimits;
            jl.max = HingeLimit;
            newHinge.limits = jl;

            newHinge.useSpring = m_cachedUseSpring;
            if (m_cachedUseSpring) newHinge.spring = m_cachedSpring;
            newHinge.useMotor = m_cachedUseMotor;
            if (m_cachedUseMotor) newHinge.motor = m_cachedMotor;

            Hinge = newHinge;

            // The foregrip holds its own joint and Rigidbody references; without this it would
            // keep the destroyed ones.
            if (m_foregrip != null)
            {
                m_foregrip.Hinge = newHinge;
                m_foregrip.RB = m_hingeRB;
            }
        }

        /// <summary>
        /// Reads the base's private flag through the cached FieldInfo; true when the field wasn't
        /// found.
        /// </summary>
        private bool GetBaseEjectsOnOpen()
        {
            if (m_ejectsOnOpenField != null)
                return (bool)m_ejectsOnOpenField.GetValue(this);
            return true;
        }

        public override Transform GetMuzzle()
        {
            // ShotgunMuzzle is used only when assigned; FireShotgun passes this result to Fire.
            if (CurrentMode == FireMode.Shotgun && ShotgunMuzzle != null)
                return ShotgunMuzzle;
            return base.GetMuzzle();
        }

        private void UpdateRifleSight()
        {
            if (RifleSight != null)
            {
                Vector3 rot = (CurrentMode == FireMode.Rifle)
                    ? RifleSightRotation_Rifle
                    : RifleSightRotation_Shotgun;
                RifleSight.localRotation = Quaternion.Euler(rot);
            }
        }

        private void UpdateSwitchTransform()
        {
            if (SwitchTransform != null)
            {
                Vector3 pos = (CurrentMode == FireMode.Rifle)
                    ? SwitchPosition_Rifle
                    : SwitchPosition_Shotgun;
                SwitchTransform.localPosition = pos;
            }
        }

        /// <summary>
        /// Cocks only the shotgun hammer, plays the prefire sound and refreshes hammer visuals;
        /// does nothing without a shotgun chamber.
        /// </summary>
        public void SyncShotgunHammerWithBase()
        {
            if (ShotgunChamber != null)
            {
                m_isShotgunHammerCocked = true;
                PlayAudioEvent(FirearmAudioEventType.Prefire, 1f);
                UpdateVisualHammers();
            }
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            // Streamlined mode toggles on the AX button; otherwise a touchpad press with y below
            // 0.1 toggles, e.g. a press at y = -0.6 switches modes while one at y = 0.5 does not.
            if (hand.IsInStreamlinedMode)
            {
                if (hand.Input.AXButtonDown)
                    ToggleMode();
            }
            else
            {
                Vector2 touchpad = hand.Input.TouchpadAxes;
                if (hand.Input.TouchpadDown && touchpad.y < 0.1f)
                    ToggleMode();
            }

            // In shotgun mode the extra chamber's trigger, reset and firing are handled here
            // before the base handler, which still runs afterwards in both modes.
            if (CurrentMode == FireMode.Shotgun)
            {
                if (ShotgunTrigger != null)
                {
                    // Until a release has been seen since the last mode change, the visual trigger
                    // stays at rest even while the trigger is held.
                    if (m_hasTriggeredUpSinceBegin)
                        m_shotgunTriggerFloat = hand.Input.TriggerFloat;
                    else
                        m_shotgunTriggerFloat = 0f;

                    float interpVal = Mathf.Lerp(
                        ShotgunTriggerUnpulled,
                        ShotgunTriggerPulled,
                        m_shotgunTriggerFloat);

                    if (ShotgunTriggerInterpStyle == FVRPhysicalObject.InterpStyle.Rotation)
                    {
                        Vector3 euler = ShotgunTrigger.localEulerAngles;
                        euler[(int)ShotgunTriggerAxis] = interpVal;
                        ShotgunTrigger.localEulerAngles = euler;
                    }
                    else if (ShotgunTriggerInterpStyle == FVRPhysicalObject.InterpStyle.Translate)
                    {
                        Vector3 pos = ShotgunTrigger.localPosition;
                        pos[(int)ShotgunTriggerAxis] = interpVal;
                        ShotgunTrigger.localPosition = pos;
                    }
                }

                // Same gate for the firing value: a trigger held at the mode change reads 0 here
                // until TriggerUp.
                if (m_hasTriggeredUpSinceBegin)
                    m_triggerFloat = hand.Input.TriggerFloat;
                else
                    m_triggerFloat = 0f;

                // Hysteresis: after a shot the pull must fall to 0.45 or below before a pull
                // reaching 0.9 fires again, e.g. easing to 0.5 and squeezing back to 1.0 does not
                // fire.
                if (!HasTriggerReset && m_triggerFloat <= 0.45f)
                    HasTriggerReset = true;

                if (!m_hasTriggeredUpSinceBegin && hand.Input.TriggerUp)
                    m_hasTriggeredUpSinceBegin = true;

                // Fires only with the action closed; FireShotgun also needs the shotgun hammer
                // cocked, so without SyncShotgunHammerWithBase each opening allows one shotgun
                // pull, live or dry.
                if (m_triggerFloat >= 0.9f && HasTriggerReset && IsLatched)
                {
                    FireShotgun();
                    HasTriggerReset = false;
                }

                base.UpdateInteraction(hand);
            }
            else
            {
                base.UpdateInteraction(hand);
            }
        }

        private void ToggleMode()
        {
            // Reads the field, then assigns the property so its setter refreshes sight and
            // selector and resets trigger gating.
            if (currentMode == FireMode.Rifle)
            {
                CurrentMode = FireMode.Shotgun;
                RoundType = ShotgunRoundType;
            }
            else
            {
                CurrentMode = FireMode.Rifle;
                RoundType = m_originalRoundType;
            }
            // A quickbelt filter in force gives back the new mode's type when it ends.
            if (m_isFilteringChambers)
                m_savedRoundType = RoundType;

            PlayAudioEvent(FirearmAudioEventType.FireSelector, 1f);
        }

        private void FireShotgun()
        {
            // With the hammer down, the pull does nothing and plays no sound.
            if (!m_isShotgunHammerCocked)
                return;

            // Cleared before the chamber check, so a dry pull on an empty or unfireable chamber
            // also uses up the cock.
            m_isShotgunHammerCocked = false;
            PlayAudioEvent(FirearmAudioEventType.HammerHit, 1f);

            if (ShotgunChamber == null || !ShotgunChamber.IsFull || !ShotgunChamber.Fire())
            {
                UpdateVisualHammers();
                return;
            }

            // Captured before Fire and used afterwards to choose the gunshot sound.
            FVRFireArmRound round = ShotgunChamber.GetRound();
            // FireShotgun is reached only in shotgun mode, so GetMuzzle returns ShotgunMuzzle here
            // when it is assigned.
            Fire(ShotgunChamber, GetMuzzle(), true, 1f);

            FireMuzzleSmoke(ShotgunMuzzleFireIndex);
            FireMuzzleSmoke(ShotgunMuzzleSmokeIndex);
            AddGas(ShotgunGasOutIndex);

            // Uses ShotgunRecoilProfile with two-hand, alt-grip presence and shoulder
            // stabilisation as inputs.
            Recoil(
                IsTwoHandStabilized(),
                AltGrip != null,
                IsShoulderStabilized(),
                ShotgunRecoilProfile);

            if (round != null)
                PlayAudioGunShot(round, GM.CurrentPlayerBody.GetCurrentSoundEnvironment(), 1f);

            UpdateVisualHammers();
        }

        public override void ConfigureFromFlagDic(Dictionary<string, string> f)
        {
            // Captures the pre-mode RoundType if this runs before Awake, under the same guard as
            // Awake.
            if (!m_hasInitializedRoundTypes)
            {
                m_originalRoundType = RoundType;
                m_hasInitializedRoundTypes = true;
            }

            base.ConfigureFromFlagDic(f);

            string modeString;
            // Any value other than exactly "Shotgun" selects rifle mode; a missing key leaves mode
            // and RoundType as they are.
            if (f.TryGetValue("DrillingMode", out modeString))
            {
                FireMode parsed = (modeString == "Shotgun") ? FireMode.Shotgun : FireMode.Rifle;
                CurrentMode = parsed;

                if (parsed == FireMode.Shotgun)
                    RoundType = ShotgunRoundType;
                else
                    RoundType = m_originalRoundType;
            }
        }

        /// <summary>
        /// Writes the mode's enum name, "Rifle" or "Shotgun", which ConfigureFromFlagDic reads
        /// back.
        /// </summary>
        public override Dictionary<string, string> GetFlagDic()
        {
            Dictionary<string, string> dict = base.GetFlagDic();
            dict.Add("DrillingMode", CurrentMode.ToString());

            return dict;
        }

        public override void FVRFixedUpdate()
        {
            // Clear mismatched hovers before base.FVRFixedUpdate() reads the chambers.
            ScrubMismatchedChamberHovers();

            // The first fixed update welds a weapon that starts latched, since Awake only caches
            // the joint.
            if (!m_initialized)
            {
                m_initialized = true;
                if (IsLatched)
                    WeldBarrel();
            }

            // While welded, separation happens when the latch rotation's magnitude exceeds 5 or an
            // external unlatch is flagged; this restores the joint, so Hinge is non-null and the
            // pinning block below is skipped.
            if (m_isLatched && Hinge == null && (Mathf.Abs(m_latchRot) > 5f || m_isExternallyUnlatched))
                SeparateBarrel();

            // With no joint, latch state is pinned to closed before the base update runs.
            if (Hinge == null)
            {
                m_isLatched = true;
                m_latchRot = 0f;
                m_isExternallyUnlatched = false;
                IsLatchHeldOpen = false;
            }

            // Comparing before and after the base update finds the frame the action closes, and
            // the barrel is welded then.
            bool wasLatched = IsLatched;
            base.FVRFixedUpdate();

            if (!wasLatched && IsLatched)
                WeldBarrel();

            // The shotgun chamber can be loaded or unloaded only with the action open.
            if (ShotgunChamber != null)
                ShotgunChamber.IsAccessible = !IsLatched;

            // Rising edge of opening: the shotgun hammer is cocked once and the shell-eject flag
            // is cleared for this opening.
            if (!IsLatched && !m_wasUnlatchedLastFrame)
            {
                m_isShotgunHammerCocked = true;
                PlayAudioEvent(FirearmAudioEventType.Prefire, 1f);
                UpdateVisualHammers();
                m_wasUnlatchedLastFrame = true;
                m_hasEjectedShell = false;
            }
            else if (IsLatched)
            {
                m_wasUnlatchedLastFrame = false;
                m_hasEjectedShell = false;
            }

            // Once per opening, after the barrel's local x angle reaches HingeEjectLimit, a spent
            // shotgun shell is ejected along the chamber's forward axis; m_hasEjectedShell is set
            // even when nothing is ejected, so the check isn't repeated.
            if (GetBaseEjectsOnOpen() &&
                !IsLatched &&
                !m_hasEjectedShell &&
                Hinge != null)
            {
                if (Mathf.Abs(Hinge.transform.localEulerAngles.x) >= HingeEjectLimit)
                {
                    if (ShotgunChamber != null &&
                        ShotgunChamber.IsFull &&
                        ShotgunChamber.IsSpent)
                    {
                        PlayAudioEvent(FirearmAudioEventType.ShellEject, 1f);
                        ShotgunChamber.EjectRound(
                            ShotgunChamber.transform.position + ShotgunChamber.transform.forward * EjectOffset,
                            ShotgunChamber.transform.forward * EjectSpeed,
                            Vector3.right,
                            false);
                    }

                    m_hasEjectedShell = true;
                }
            }

            // Also runs in FVRUpdate, so a mismatched round is dropped in whichever update comes
            // first.
            EjectMismatchedChamberRounds();
        }

        // Clears the hovered chamber of any held round whose type doesn't match
        // that chamber. Only chambers this weapon owns (m_allChambers) are touched.
        private void ScrubMismatchedChamberHovers()
        {
            if (m_allChambers == null || m_allChambers.Count == 0)
                return;
            if (GM.CurrentMovementManager == null || GM.CurrentMovementManager.Hands == null)
                return;

            // Checks every tracked hand, not only the one holding this weapon.
            for (int h = 0; h < GM.CurrentMovementManager.Hands.Length; h++)
            {
                FVRViveHand hand = GM.CurrentMovementManager.Hands[h];
                if (hand == null || hand.CurrentInteractable == null)
                    continue;

                FVRFireArmRound round = hand.CurrentInteractable as FVRFireArmRound;
                if (round == null || round.HoveredOverChamber == null)
                    continue;

                // Scope guard: only act on chambers this weapon owns.
                if (!m_allChambers.Contains(round.HoveredOverChamber))
                    continue;

                if (round.RoundType != round.HoveredOverChamber.RoundType)
                {
                    round.HoveredOverChamber = null;
                }
            }
        }

        // Ejects any round that sits in one of our chambers but doesn't match
        // that chamber's round type. Zero ejection velocity, so it simply drops.
        private void EjectMismatchedChamberRounds()
        {
            if (m_allChambers == null)
                return;

            for (int i = 0; i < m_allChambers.Count; i++)
            {
                FVRFireArmChamber chamber = m_allChambers[i];
                if (chamber == null || !chamber.IsFull || chamber.GetRound() == null)
                    continue;

                if (chamber.GetRound().RoundType != chamber.RoundType)
                {
                    chamber.EjectRound(chamber.transform.position, Vector3.zero, Vector3.zero, false);
                }
            }
        }

        // Collects round classes from the barrel chambers and the shotgun chamber.
        public override List<FireArmRoundClass> GetChamberRoundList()
        {
            List<FireArmRoundClass> list = new List<FireArmRoundClass>();

            if (Barrels != null)
            {
                // Barrel rounds are listed in array order with the shotgun round last, the order
                // SetLoadedChambers consumes.
                for (int i = 0; i < Barrels.Length; i++)
                    if (Barrels[i] != null &&
                        Barrels[i].Chamber != null &&
                        Barrels[i].Chamber.IsFull &&
                        Barrels[i].Chamber.GetRound() != null)
                        list.Add(Barrels[i].Chamber.GetRound().RoundClass);
            }

            if (ShotgunChamber != null && ShotgunChamber.IsFull && ShotgunChamber.GetRound() != null)
                list.Add(ShotgunChamber.GetRound().RoundClass);

            // An empty result is returned as null rather than as an empty list.
            return list.Count > 0 ? list : null;
        }

        // Ordered distribution: rifle barrels fill first, shotgun chamber gets the
        // next class whose RoundType matches ShotgunChamber.RoundType, with any
        // leftover classes dropped silently.
        public override void SetLoadedChambers(List<FireArmRoundClass> rounds)
        {
            if (rounds == null || rounds.Count == 0)
                return;

            // Work on a copy so we can mutate without bothering the caller.
            List<FireArmRoundClass> remaining = new List<FireArmRoundClass>(rounds);

            // Rifle barrels first: for each barrel, take the first remaining class
            // that exists for this barrel chamber's RoundType. Skip the barrel
            // if no remaining class matches.
            if (Barrels != null)
            {
                for (int i = 0; i < Barrels.Length; i++)
                {
                    if (Barrels[i] == null || Barrels[i].Chamber == null)
                        continue;

                    // Example: classes [S, R1, R2] where only S fits the shotgun type and R1, R2
                    // fit the rifle type; barrel 0 takes R1, barrel 1 takes R2 and the shotgun
                    // chamber takes S, although S came first.
                    int idx = FindFirstClassForType(remaining, Barrels[i].Chamber.RoundType);
                    if (idx >= 0)
                    {
                        Barrels[i].Chamber.Autochamber(remaining[idx]);
                        remaining.RemoveAt(idx);
                    }
                }
            }

            // Shotgun chamber: match by RoundType.
            if (ShotgunChamber != null && remaining.Count > 0)
            {
                int idx = FindFirstClassForType(remaining, ShotgunChamber.RoundType);
                if (idx >= 0)
                {
                    ShotgunChamber.Autochamber(remaining[idx]);
                    remaining.RemoveAt(idx);
                }
            }
        }

        /// <summary>
        /// Returns the index of the first class AM.DoesClassExistForType accepts for the given
        /// type, or -1 when none does or the list is null.
        /// </summary>
        private int FindFirstClassForType(List<FireArmRoundClass> classes, FireArmRoundType type)
        {
            if (classes == null)
                return -1;

            for (int i = 0; i < classes.Count; i++)
                if (AM.DoesClassExistForType(classes[i], type))
                    return i;

            return -1;
        }

        /// <summary>
        /// Hides rather than overrides the base method and only forwards to it.
        /// </summary>
        public void UpdateVisualHammers()
        {
            base.UpdateVisualHammers();
        }

        public override void FVRUpdate()
        {
            // Applies the weld pose in the frame after WeldBarrel, so the barrel sits where it was
            // measured in Awake rather than where SetParent left it.
            if (m_needsPreciseSnap && m_hingeGO != null)
            {
                m_hingeGO.transform.localPosition = m_weldedLocalPos;
                m_hingeGO.transform.localRotation = m_weldedLocalRot;
                m_needsPreciseSnap = false;
            }

            base.FVRUpdate();

            // Limit the accessible chambers to the type of round the off-hand
            // is hovering in a quickbelt slot.
            CheckQuickBeltSlotsForAmmo();

            // Repeats the fixed-update checks each frame, after filtering may have changed
            // FChambers.
            ScrubMismatchedChamberHovers();
            EjectMismatchedChamberRounds();
        }

        /// <summary>
        /// Filtering needs the weapon to be held, and the other hand's hovered quickbelt slot
        /// decides it; Hands[0] and Hands[1] are taken as the two hands.
        /// </summary>
        private void CheckQuickBeltSlotsForAmmo()
        {
            // Find which hand (if any) is holding our weapon.
            FVRViveHand holdingHand = null;
            foreach (FVRViveHand hand in GM.CurrentMovementManager.Hands)
            {
                if (hand.CurrentInteractable == this)
                {
                    holdingHand = hand;
                    break;
                }
            }

            // When no hand holds the weapon, this returns before the restore branch, so any filter
            // stays in place.
            if (holdingHand == null)
                return;

            // The off-hand (the one not holding us) is the one that reads
            // the quickbelt.
            FVRViveHand offHand = (holdingHand == GM.CurrentMovementManager.Hands[0])
                ? GM.CurrentMovementManager.Hands[1]
                : GM.CurrentMovementManager.Hands[0];

            if (offHand.CurrentHoveredQuickbeltSlot != null &&
                offHand.CurrentHoveredQuickbeltSlot.HeldObject is FVRFireArmRound quickbeltRound)
            {
                // Refilters only on first entry or when the hovered round's type differs from the
                // last one, so hovering the same slot doesn't rebuild FChambers every frame.
                if (!m_isFilteringChambers ||
                    m_lastFilteredType == null ||
                    m_lastFilteredType != quickbeltRound.RoundType)
                {
                    FilterChambersForRoundType(quickbeltRound.RoundType);
                }
            }
            else
            {
                if (m_isFilteringChambers)
                {
                    RestoreAllChambers();
                }
            }
        }

        private void FilterChambersForRoundType(FireArmRoundType roundType)
        {
            // RoundType is saved only on entering filtering, so moving between slots of different
            // types still restores the pre-filter type.
            if (!m_isFilteringChambers)
                m_savedRoundType = RoundType;
            m_isFilteringChambers = true;
            m_lastFilteredType = roundType;
            RoundType = roundType;

            // FChambers is rebuilt from m_allChambers with only chambers of this type, and is left
            // empty if none match.
            FChambers.Clear();
            foreach (FVRFireArmChamber chamber in m_allChambers)
            {
                if (chamber.RoundType == roundType)
                    FChambers.Add(chamber);
            }
        }

        private void RestoreAllChambers()
        {
            // Returns to the saved type, which ToggleMode updates during filtering, and refills
            // FChambers in m_allChambers order.
            RoundType = m_savedRoundType;

            m_isFilteringChambers = false;
            m_lastFilteredType = null;

            FChambers.Clear();
            FChambers.AddRange(m_allChambers);
        }
    }
}
