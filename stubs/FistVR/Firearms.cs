// Stand-in for the game's FistVR firearms, chambers and rounds, with only what src/, the example
// and the tests call. Chambers and latching work; firing, smoke, gas, recoil and sounds only log a
// line each through Debug: there is no renderer, audio or ballistics.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public enum FireArmRoundType { }
    public enum FireArmRoundClass { }
    public enum FirearmAudioEventType { Prefire, HammerHit, FireSelector, ShellEject }

    public class FVRFireArmRecoilProfile : UnityEngine.Object { }

    public class FVRFireArmRound : FVRPhysicalObject
    {
        public FireArmRoundType RoundType;
        public FireArmRoundClass RoundClass;
        public FVRFireArmChamber HoveredOverChamber;
        public bool IsSpent;
    }

    /// <summary>Holds one round.</summary>
    public class FVRFireArmChamber : MonoBehaviour
    {
        public FVRFireArm Firearm;
        public bool IsAccessible;
        public FireArmRoundType RoundType;
        private FVRFireArmRound m_round;

        public bool IsFull { get { return m_round != null; } }
        public bool IsSpent { get { return IsFull && m_round.IsSpent; } }
        public FVRFireArmRound GetRound() { return m_round; }

        /// <summary>Puts the given round in, as loading by hand does.</summary>
        public void SetRound(FVRFireArmRound round) { m_round = round; }

        /// <summary>Spends a full, unspent round.</summary>
        public bool Fire()
        {
            if (!IsFull || m_round.IsSpent) return false;
            m_round.IsSpent = true;
            return true;
        }

        /// <summary>Chambers a new round of the given class and this chamber's type.</summary>
        public void Autochamber(FireArmRoundClass roundClass)
        {
            m_round = new GameObject("Round " + roundClass).AddComponent<FVRFireArmRound>();
            m_round.RoundType = RoundType;
            m_round.RoundClass = roundClass;
        }

        public FVRFireArmRound EjectRound(Vector3 position, Vector3 velocity, Vector3 angularVelocity, bool forceCaselessEject)
        {
            FVRFireArmRound round = m_round;
            m_round = null;
            if (round != null) round.transform.position = position;
            return round;
        }
    }

    public class FVRFireArm : FVRPhysicalObject
    {
        public FireArmRoundType RoundType;
        public List<FVRFireArmChamber> FChambers = new List<FVRFireArmChamber>();
        public Transform MuzzlePos;

        public virtual Transform GetMuzzle() { return MuzzlePos; }

        public void Fire(FVRFireArmChamber chamber, Transform muzzle, bool doBuzz, float velocityMultiplier)
        {
            FVRFireArmRound round = chamber.GetRound();
            Debug.Log(name + " fires " + (round == null ? "nothing" : round.RoundClass.ToString()) + " from " + (muzzle == null ? "no muzzle" : muzzle.name));
        }

        public void FireMuzzleSmoke(int index) { Debug.Log(name + " muzzle effect " + index); }
        public void AddGas(int index) { Debug.Log(name + " gas out " + index); }

        public void Recoil(bool twoHandStabilized, bool foregripStabilized, bool shoulderStabilized, FVRFireArmRecoilProfile profile)
        {
            Debug.Log(string.Format("{0} recoil with profile {1} (two hands {2}, foregrip {3}, shoulder {4})", name,
                profile == null ? "none" : profile.name, twoHandStabilized, foregripStabilized, shoulderStabilized));
        }

        public void PlayAudioEvent(FirearmAudioEventType eventType, float pitch) { Debug.Log(name + " sound " + eventType); }

        public void PlayAudioGunShot(FVRFireArmRound round, FVRSoundEnvironment environment, float pitch)
        {
            Debug.Log(name + " gunshot sound of " + round.RoundClass);
        }

        // No hand or shoulder positions are tracked here.
        public bool IsTwoHandStabilized() { return false; }
        public bool IsShoulderStabilized() { return false; }

        public virtual void ConfigureFromFlagDic(Dictionary<string, string> f) { }
        public virtual Dictionary<string, string> GetFlagDic() { return new Dictionary<string, string>(); }

        public virtual List<FireArmRoundClass> GetChamberRoundList()
        {
            var list = new List<FireArmRoundClass>();
            foreach (FVRFireArmChamber chamber in FChambers)
                if (chamber.IsFull) list.Add(chamber.GetRound().RoundClass);
            return list.Count > 0 ? list : null;
        }

        public virtual void SetLoadedChambers(List<FireArmRoundClass> rounds)
        {
            for (int i = 0; i < rounds.Count && i < FChambers.Count; i++)
                FChambers[i].Autochamber(rounds[i]);
        }
    }

    public class ClosedBoltWeapon : FVRFireArm
    {
        public FVRFireArmChamber Chamber;
    }

    /// <summary>
    /// Starts latched. Unlatches when the latch is turned past 5 degrees either way or on an outside
    /// request, and latches again once the hinge is back closed with the latch free. No swing
    /// physics: the host turns the hinge.
    /// </summary>
    public class BreakActionWeapon : FVRFireArm
    {
        [Serializable]
        public class BreakActionBarrel
        {
            public FVRFireArmChamber Chamber;
        }

        public BreakActionBarrel[] Barrels;
        public HingeJoint Hinge;
        public float HingeLimit;
        public float HingeEjectLimit;
        public float EjectOffset;
        public float EjectSpeed;
        private bool m_EjectsOnOpen = true;

        public Vector3 m_foreStartPos;
        public bool m_isLatched = true;
        public float m_latchRot;
        public bool m_isExternallyUnlatched;
        public bool IsLatchHeldOpen;
        public bool m_hasTriggeredUpSinceBegin;
        public bool HasTriggerReset;
        public float m_triggerFloat;

        public bool IsLatched { get { return m_isLatched; } }

        public override void Awake()
        {
            base.Awake();
            if (Barrels != null)
                foreach (BreakActionBarrel barrel in Barrels)
                {
                    barrel.Chamber.Firearm = this;
                    FChambers.Add(barrel.Chamber);
                }
            if (Hinge != null)
                m_foreStartPos = Hinge.transform.localPosition;
        }

        public override void FVRFixedUpdate()
        {
            base.FVRFixedUpdate();
            if (m_isLatched)
            {
                if (Mathf.Abs(m_latchRot) > 5f || m_isExternallyUnlatched)
                {
                    m_isLatched = false;
                    m_isExternallyUnlatched = false;
                }
            }
            else if (Hinge != null && Mathf.Abs(m_latchRot) <= 5f && !IsLatchHeldOpen)
            {
                float x = Hinge.transform.localEulerAngles.x;
                m_isLatched = x < 1f || x > 359f;
            }
        }

        public void UpdateVisualHammers() { }
    }
}
