/*
 * Foregrip for a break-action weapon whose hinge joint or rigidbody may be missing. Each update
 * and interaction is passed to the base class only when the joint or rigidbody it needs exists.
 */
using UnityEngine;
using FistVR;

namespace GarlaTro.Break
{
    public class BreakActionForegrip : FVRShotgunForegrip
    {
        public override void FVRFixedUpdate()
        {
            if (RB == null)
                return;
            base.FVRFixedUpdate();
        }

        public override bool IsInteractable()
        {
            return base.IsInteractable();
        }

        public override void FVRUpdate()
        {
            if (Hinge == null)
                return;
            base.FVRUpdate();
        }

        public override void UpdateInteraction(FVRViveHand hand)
        {
            if (Hinge == null)
                return;
            base.UpdateInteraction(hand);
        }

        public override void EndInteraction(FVRViveHand hand)
        {
            if (Hinge != null)
            {
                base.EndInteraction(hand);
                return;
            }

            // Without a hinge, release is done here instead: the grip clears its held state and,
            // if functionality is enabled, stops being the primary object's alternate grip.
            this.m_isHeld = false;
            this.m_hand = null;

            if (this.FunctionalityEnabled && this.PrimaryObject != null)
            {
                if (this.PrimaryObject.AltGrip == this)
                    this.PrimaryObject.AltGrip = null;
            }
        }
    }
}
