// Stand-in for the game's FistVR classes, which can't be had here: interactive objects, hands,
// grips and the game managers, with only what src/, the example and the tests call. The host sets
// the hands' input each frame and fills GM; nothing here tracks a real hand.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    /// <summary>The engine's Update and FixedUpdate reach the game's FVRUpdate and FVRFixedUpdate.</summary>
    public class FVRInteractiveObject : MonoBehaviour
    {
        public bool m_isHeld;
        public FVRViveHand m_hand;

        public virtual void Awake() { }
        protected void Update() { FVRUpdate(); }
        protected void FixedUpdate() { FVRFixedUpdate(); }
        public virtual void FVRUpdate() { }
        public virtual void FVRFixedUpdate() { }
        public virtual bool IsInteractable() { return true; }

        /// <summary>The holding hand calls this each frame.</summary>
        public virtual void UpdateInteraction(FVRViveHand hand)
        {
            m_isHeld = true;
            m_hand = hand;
        }

        public virtual void EndInteraction(FVRViveHand hand)
        {
            m_isHeld = false;
            m_hand = null;
        }
    }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
        public enum Axis { X, Y, Z }
        public enum InterpStyle { Translate, Rotation }

        public FVRInteractiveObject AltGrip;
    }

    public class FVRShotgunForegrip : FVRInteractiveObject
    {
        public FVRPhysicalObject PrimaryObject;
        public HingeJoint Hinge;
        public Rigidbody RB;
        public bool FunctionalityEnabled = true;

        /// <summary>Lets go, and unlinks the grip from its primary object when it is that object's AltGrip.</summary>
        public override void EndInteraction(FVRViveHand hand)
        {
            base.EndInteraction(hand);
            if (PrimaryObject != null && PrimaryObject.AltGrip == this)
                PrimaryObject.AltGrip = null;
        }
    }

    public struct HandInput
    {
        public float TriggerFloat;
        public bool TriggerUp;
        public bool TouchpadDown;
        public Vector2 TouchpadAxes;
        public bool AXButtonDown;
    }

    public class FVRQuickBeltSlot
    {
        public FVRPhysicalObject HeldObject;
    }

    /// <summary>A hand whose input the host sets; each frame it updates the object it holds.</summary>
    public class FVRViveHand : MonoBehaviour
    {
        public bool IsInStreamlinedMode;
        public HandInput Input;
        public FVRInteractiveObject CurrentInteractable;
        public FVRQuickBeltSlot CurrentHoveredQuickbeltSlot;

        private void Update()
        {
            if (CurrentInteractable != null)
                CurrentInteractable.UpdateInteraction(this);
        }
    }

    public class FVRMovementManager
    {
        public FVRViveHand[] Hands;
    }

    public enum FVRSoundEnvironment { None }

    public class FVRPlayerBody
    {
        public FVRSoundEnvironment GetCurrentSoundEnvironment() { return FVRSoundEnvironment.None; }
    }

    /// <summary>The game manager: the host sets both.</summary>
    public static class GM
    {
        public static FVRMovementManager CurrentMovementManager;
        public static FVRPlayerBody CurrentPlayerBody;
    }

    /// <summary>The ammo manager: which round classes exist for each round type, as the host fills it.</summary>
    public static class AM
    {
        public static readonly Dictionary<FireArmRoundType, List<FireArmRoundClass>> ClassesByType = new Dictionary<FireArmRoundType, List<FireArmRoundClass>>();

        public static bool DoesClassExistForType(FireArmRoundClass roundClass, FireArmRoundType type)
        {
            List<FireArmRoundClass> classes;
            return ClassesByType.TryGetValue(type, out classes) && classes.Contains(roundClass);
        }
    }
}
