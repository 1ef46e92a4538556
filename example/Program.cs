/*
 * Runs a scripted tour of the mod's components and prints what each one does. Each section builds
 * a fresh scene through Host, advances it in fixed 0.02 s frames with Application.RunFrame or
 * Host.Run, prints readings, and destroys what it built. Time.time keeps counting across sections.
 * The GM globals set by BuildBreakAction and the AM round table set by BuildDrilling stay in place
 * after Host.Clear. All Drilling sections reuse the same rig, so each one starts from the state
 * the previous section left: the mode, the loaded shell, latching and the chambers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FistVR;
using GarlaTro.Break;
using GarlaTro.DrillingRifle;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Console.WriteLine("== BloodBondSR: names after the spawn");
        GameObject ammo = Host.SpawnBloodBond();
        // The true argument includes the inactive HiddenShell and the root itself. Each name is
        // marked when a Collider is still on it after the spawn.
        foreach (Transform t in ammo.GetComponentsInChildren<Transform>(true))
            Console.WriteLine("  " + t.name + (t.GetComponent<Collider>() != null ? " (collider)" : ""));
        UnityEngine.Object.Destroy(ammo);

        Console.WriteLine("== ComponentActivateRandomRuntime: children kept on each spawn");
        // SpawnLoot is random, so six spawns are printed. Each spawn has Left (0..0.5) and Right
        // (0.5..1) sharing Group 1, Always in Group 0 with Probability 1, and Rare in Group 0 with
        // Probability 0.3.
        for (int spawn = 1; spawn <= 6; spawn++)
        {
            GameObject loot = Host.SpawnLoot();
            // Leaves out the root and keeps children whose own activeSelf is true, whatever their
            // parent's state.
            var kept = loot.GetComponentsInChildren<Transform>(true).Where(t => t != loot.transform && t.gameObject.activeSelf);
            Console.WriteLine("  spawn " + spawn + ": " + string.Join(", ", kept.Select(t => t.name)));
            UnityEngine.Object.Destroy(loot);
        }
        // Destroy in Unity takes effect at the end of a frame, so this frame clears the six
        // destroyed loot roots before the next section.
        Application.RunFrame(0.02f);

        Console.WriteLine("== CooldownSound: 4 shots 0.1 s apart, then 4 shots 2 s apart");
        ClosedBoltWeapon rifle = Host.BuildCooldownGun();
        // Shoot already runs two frames (0.04 s). A gap of 0.06 (3 frames) therefore puts shots
        // 0.1 s apart, and 1.96 (98 frames) puts them 2.00 s apart. The first 2f gap is 100
        // frames, so shots four and five are 2.04 s apart. The last 1.96 runs after the eighth
        // shot.
        foreach (float gap in new[] { 0.06f, 0.06f, 0.06f, 2f, 1.96f, 1.96f, 1.96f, 1.96f })
        {
            // Ejects and destroys the previous spent round, chambers a new one, runs a frame, then
            // fires it and runs another frame. The printed time is taken after both frames.
            Host.Shoot(rifle);
            Console.WriteLine("  shot at t=" + Time.time.ToString("F2"));
            Host.Run(gap);
        }
        UnityEngine.Object.Destroy(rifle.gameObject);
        Console.WriteLine("  a CooldownSound with no weapon:");
        // One frame of a CooldownSound on an object with no ClosedBoltWeapon. It is then destroyed
        // and a frame runs before the next section.
        GameObject lonely = new GameObject("Lonely");
        lonely.AddComponent<CooldownSound>();
        Application.RunFrame(0.02f);
        UnityEngine.Object.Destroy(lonely);
        Application.RunFrame(0.02f);

        Console.WriteLine("== CryErosionDriver: _ErosionValue of both renderers, and shown");
        CryErosionDriver statue = Host.BuildStatue();
        // Erosion reads _ErosionValue back through each renderer's property block. The true
        // argument also covers disabled renderers, and BuildStatue lists none on the driver.
        Action<string> erosion = when => Console.WriteLine("  " + when + ": " + string.Join(", ",
            statue.GetComponentsInChildren<Renderer>(true).Select(r => Host.Erosion(r).ToString("F2") + (r.enabled ? " shown" : " hidden"))));
        Application.RunFrame(0.02f);
        erosion("first frame");
        // A 2 s burn read after 1 s (50 frames) should sit partway; the next 2 s runs past its
        // end.
        statue.BurnOver(2f);
        Host.Run(1f);
        erosion("BurnOver(2), 1 s later");
        Host.Run(2f);
        erosion("2 s more");
        statue.Restore();
        erosion("Restore");
        // A zero-length burn, read one frame later.
        statue.BurnOver(0f);
        Application.RunFrame(0.02f);
        erosion("BurnOver(0), next frame");
        UnityEngine.Object.Destroy(statue.gameObject);

        Console.WriteLine("== CustomWaggleJoint: limits 60 left, 20 right; hinge angle from rest, distance, graphic off the particle");
        // Each setup gets a fresh joint and changes one thing from BuildWaggle's defaults: the
        // inverted axis is passed in, and the other two flags are set here.
        foreach (string setup in new[] { "plain", "invertWaggleAxis", "useSpring", "ManualExecution" })
        {
            CustomWaggleJoint joint = Host.BuildWaggle(setup == "invertWaggleAxis");
            joint.useSpring = setup == "useSpring";
            joint.ManualExecution = setup == "ManualExecution";
            Console.Write("  " + setup + ":");
            for (int step = 0; step < 3; step++)
            {
                // Three readings 0.5 s (25 frames) apart. Each reading prints the signed hinge
                // angle, the particle's distance from the pivot, and the angle between the
                // graphic's forward and the particle. Example: with rest forward and the particle
                // straight down, cross(forward, down) is +right, giving +90.
                Host.Run(0.5f);
                Vector3 particle = Host.Particle(joint);
                Console.Write(string.Format(" [{0:F1}, {1:F2}, {2:F1}]", Host.HingeAngle(joint), particle.magnitude,
                    Vector3.Angle(joint.hingeGraphic.rotation * Vector3.forward, particle)));
            }
            if (joint.ManualExecution)
            {
                // Twenty-five direct Execute calls with no frames between them. This is only done
                // in the ManualExecution setup.
                for (int i = 0; i < 25; i++) joint.Execute();
                Console.Write(" after 25 Execute(): " + Host.HingeAngle(joint).ToString("F1"));
            }
            Console.WriteLine();
            UnityEngine.Object.Destroy(joint.gameObject);
        }

        Console.WriteLine("== FireLightFlicker: intensity over frames");
        // The second range has FlickerMin equal to FlickerMax at 1. BaseIntensity is 2 in both,
        // and intensity is read every 0.2 s (10 frames).
        foreach (float[] range in new[] { new[] { 0.5f, 1.5f }, new[] { 1f, 1f } })
        {
            FireLightFlicker fire = Host.BuildFire(range[0], range[1]);
            Console.Write("  FlickerMin " + range[0] + ", FlickerMax " + range[1] + ":");
            for (int i = 0; i < 8; i++)
            {
                Host.Run(0.2f);
                Console.Write(" " + fire.GetComponent<Light>().intensity.ToString("F2"));
            }
            Console.WriteLine();
            UnityEngine.Object.Destroy(fire.gameObject);
        }

        Console.WriteLine("== GunStockLace: angle from rest while the stock moves sideways, maxDeviationAngle 30");
        // A layer of -1 means no box is placed. The mask is 1 << 8, so layer 8 is in it and layer
        // 9 is not.
        foreach (int boxLayer in new[] { -1, 8, 9 })
        {
            GunStockLace lace = Host.BuildLace();
            if (boxLayer >= 0) Host.PlaceBox(lace, boxLayer);
            // SwingLace moves the stock 0.02 sideways per frame for 25 frames (0.5 in total), then
            // holds it still for 75, recording 100 angles. The angles are unsigned, between the
            // lace's down and world down. The print takes indices 0, 10, …, 90 and the largest.
            float[] angles = Host.SwingLace(lace, 25);
            Console.WriteLine("  " + (boxLayer < 0 ? "no box" : "box on layer " + boxLayer + (boxLayer == 8 ? " (in the mask)" : " (outside the mask)")) + ": "
                + string.Join(" ", angles.Where((a, i) => i % 10 == 0).Select(a => a.ToString("F1"))) + ", largest " + angles.Max().ToString("F1"));
            // Clear also removes the Stock parent that BuildLace creates.
            Host.Clear();
        }

        Console.WriteLine("== BreakActionModded and BreakActionForegrip");
        // With a null setUp, the weapon has only BuildBreakAction's defaults, HingeLimit 45 and
        // HingeEjectLimit 30.
        Rig<BreakActionModded> rig = Host.BuildBreakAction<BreakActionModded>(null);
        // Welded needs all three: no Rigidbody, no HingeJoint, and the weapon as parent. Otherwise
        // the barrel's parent is printed.
        Action<string> barrel = when => Console.WriteLine("  " + when + ": " + (rig.Welded ? "welded at " + rig.Barrel.transform.localPosition
            + " " + rig.Barrel.transform.localEulerAngles : "free, parent " + (rig.Barrel.transform.parent == null ? "none" : rig.Barrel.transform.parent.name))
            + ", latched " + rig.Gun.IsLatched + ", foregrip held " + rig.Grip.m_isHeld);
        Application.RunFrame(0.02f);
        barrel("first frame");
        // The foregrip is held for 0.1 s, which is 5 frames.
        rig.Hand.CurrentInteractable = rig.Grip;
        Host.Run(0.1f);
        barrel("the hand holds the foregrip 5 frames");
        // Move sets m_latchRot to 30 and the hinge angle to 0, then runs one frame. In the stub, a
        // latch past 5 degrees unlatches.
        rig.Move(30f, 0f);
        barrel("latch turned to 30");
        // These are fetched after unlatching. They are compared with BuildBreakAction's values,
        // and the foregrip's Hinge and RB are checked against the current components.
        var body = rig.Barrel.GetComponent<Rigidbody>();
        var hinge = rig.Barrel.GetComponent<HingeJoint>();
        Console.WriteLine("  rebuilt: mass " + body.mass + ", drag " + body.drag + ", gravity " + body.useGravity + ", axis " + hinge.axis
            + ", connectedAnchor " + hinge.connectedAnchor + ", limits " + hinge.limits.min + " to " + hinge.limits.max
            + ", foregrip points at them " + (rig.Grip.Hinge == hinge && rig.Grip.RB == body));
        Application.RunFrame(0.02f);
        // The stub only relatches when the hinge x angle is under 1 or over 359, so at 40 the
        // weapon stays unlatched.
        rig.Move(0f, 40f);
        barrel("hinge at 40, latch let go");
        // At a hinge angle of 0, with the latch back under 5 and not held open, the stub relatches
        // in this frame.
        rig.Move(0f, 0f);
        barrel("hinge back at 0");
        // The stub clears this flag in the same frame it unlatches.
        rig.Gun.m_isExternallyUnlatched = true;
        Application.RunFrame(0.02f);
        barrel("outside unlatch");
        // Under the stub's rule, a closed hinge with a free latch latches again one frame after
        // the outside unlatch.
        rig.Move(0f, 0f);
        barrel("hinge still closed, next frame");
        // The hand drops the foregrip before EndInteraction, so the grip is released by a hand
        // that no longer holds it.
        rig.Hand.CurrentInteractable = null;
        rig.Grip.EndInteraction(rig.Hand);
        Console.WriteLine("  let go: held " + rig.Grip.m_isHeld + ", hand " + (rig.Grip.m_hand == null ? "none" : "kept")
            + ", weapon's AltGrip " + (rig.Gun.AltGrip == null ? "none" : rig.Gun.AltGrip.name));
        Host.Clear();

        Console.WriteLine("== Drilling: open and close");
        // BuildDrilling also fills AM.ClassesByType with one class per round type and makes the
        // main hand hold the weapon.
        Rig<Drilling> drill = Host.BuildDrilling(null);
        Drilling d = drill.Gun;
        Action<string> action = when => Console.WriteLine("  " + when + ": " + (drill.Welded ? "welded" : "free") + ", latched " + d.IsLatched
            + ", ShotgunChamber accessible " + d.ShotgunChamber.IsAccessible + ", full " + d.ShotgunChamber.IsFull);
        Application.RunFrame(0.02f);
        action("first frame");
        drill.Move(30f, 0f);
        action("latch turned to 30");
        // 20 degrees is below HingeEjectLimit 30. The shell is unspent and placed with SetRound
        // directly.
        drill.Move(0f, 20f);
        d.ShotgunChamber.SetRound(Host.MakeRound(Host.ShotgunType, Host.ShotgunClass, false));
        action("hinge at 20, a shell loaded");
        drill.Move(0f, 0f);
        action("closed");

        Console.WriteLine("== Drilling: mode switch");
        Action<string> mode = when => Console.WriteLine("  " + when + ": " + d.CurrentMode + ", sight " + d.RifleSight.localEulerAngles
            + ", switch " + d.SwitchTransform.localPosition + ", RoundType " + (int)d.RoundType + ", muzzle " + d.GetMuzzle().name);
        // Host.Frame clears TouchpadDown, AXButtonDown and TriggerUp after the frame, so each
        // press counts for one frame only.
        Host.Frame(drill.Hand, new HandInput { TouchpadDown = true, TouchpadAxes = new Vector2(0f, -0.5f) });
        mode("touchpad press at y -0.5");
        Host.Frame(drill.Hand, new HandInput { TouchpadDown = true, TouchpadAxes = new Vector2(0f, 0.5f) });
        mode("touchpad press at y 0.5");
        drill.Hand.IsInStreamlinedMode = true;
        Host.Frame(drill.Hand, new HandInput { AXButtonDown = true });
        mode("AX in streamlined mode");
        // The trigger is held at 1 on the AX press frame and is never released before the next
        // section.
        Host.Frame(drill.Hand, new HandInput { AXButtonDown = true, TriggerFloat = 1f });
        mode("AX again, the trigger held");
        drill.Hand.IsInStreamlinedMode = false;

        Console.WriteLine("== Drilling: shotgun fire");
        // There has been no TriggerUp since the previous frame, so this tests a trigger held over
        // from the switch.
        Host.Frame(drill.Hand, new HandInput { TriggerFloat = 1f });
        Console.WriteLine("  trigger held since the switch: shell spent " + d.ShotgunChamber.IsSpent);
        Console.WriteLine("  released and pulled to 1:");
        // Pull gives one TriggerUp frame and then one frame at TriggerFloat 1. The second Pull
        // comes after the first has had its effect on the shell.
        Host.Pull(drill.Hand, 1f);
        Console.WriteLine("  released and pulled again:");
        Host.Pull(drill.Hand, 1f);
        Console.WriteLine("  opened, then past HingeEjectLimit 30 twice:");
        // An empty input releases the trigger before the action is opened.
        drill.Hand.Input = new HandInput();
        // The latch unlatches first. Then two frames run at 35 and 40, both past HingeEjectLimit
        // 30.
        drill.Move(30f, 0f);
        drill.Move(0f, 35f);
        drill.Move(0f, 40f);
        action("at 40");

        Console.WriteLine("== Drilling: saved rounds");
        // Prints "null" when GetChamberRoundList returns null; in the stub's base version that
        // means no chamber is full.
        Func<string> rounds = () => { List<FireArmRoundClass> list = d.GetChamberRoundList(); return list == null ? "null" : string.Join(", ", list.Select(c => (int)c)); };
        // The stub's Autochamber creates a new round of the chamber's own RoundType and the given
        // class.
        d.Barrels[0].Chamber.Autochamber(Host.RifleClass);
        d.ShotgunChamber.Autochamber(Host.ShotgunClass);
        Console.WriteLine("  both loaded: GetChamberRoundList " + rounds());
        // The ejected rounds are not destroyed; they stay at the origin.
        d.Barrels[0].Chamber.EjectRound(Vector3.zero, Vector3.zero, Vector3.zero, false);
        d.ShotgunChamber.EjectRound(Vector3.zero, Vector3.zero, Vector3.zero, false);
        Console.WriteLine("  emptied: " + rounds());
        // The shotgun class is listed first, so the print shows which chamber each list entry
        // reaches.
        d.SetLoadedChambers(new List<FireArmRoundClass> { Host.ShotgunClass, Host.RifleClass });
        Console.WriteLine("  SetLoadedChambers(2, 1): rifle barrel " + (int)d.Barrels[0].Chamber.GetRound().RoundClass
            + ", ShotgunChamber " + (int)d.ShotgunChamber.GetRound().RoundClass);

        Console.WriteLine("== Drilling: wrong rounds");
        // The off hand holds a rifle round hovered over the shotgun chamber for one frame.
        FVRFireArmRound stray = Host.MakeRound(Host.RifleType, Host.RifleClass, false);
        stray.HoveredOverChamber = d.ShotgunChamber;
        drill.OffHand.CurrentInteractable = stray;
        Application.RunFrame(0.02f);
        Console.WriteLine("  rifle round held over ShotgunChamber: hover " + (stray.HoveredOverChamber == null ? "lost" : "kept"));
        drill.OffHand.CurrentInteractable = null;
        // Placing the wrong round with SetRound skips the hover path. The following frame shows
        // whether it stays.
        d.ShotgunChamber.EjectRound(Vector3.zero, Vector3.zero, Vector3.zero, false);
        d.ShotgunChamber.SetRound(stray);
        Application.RunFrame(0.02f);
        Console.WriteLine("  rifle round put into ShotgunChamber, next frame: full " + d.ShotgunChamber.IsFull);

        Console.WriteLine("== Drilling: quickbelt filter");
        var slot = new FVRQuickBeltSlot();
        drill.OffHand.CurrentHoveredQuickbeltSlot = slot;
        foreach (FireArmRoundType type in new[] { Host.ShotgunType, Host.RifleType, (FireArmRoundType)0 })
        {
            // Type 0 marks the case where the slot holds nothing. The other two cases hold a fresh
            // unspent round of that type.
            slot.HeldObject = (int)type == 0 ? null : Host.MakeRound(type, default(FireArmRoundClass), false);
            Application.RunFrame(0.02f);
            Console.WriteLine("  hovered slot holds " + ((int)type == 0 ? "nothing" : "a round of type " + (int)type) + ": FChambers "
                + string.Join(", ", d.FChambers.Select(c => c.name)) + ", RoundType " + (int)d.RoundType);
        }

        Console.WriteLine("== Drilling: saved mode");
        // These are the flags of d as the earlier switch left it.
        Console.WriteLine("  GetFlagDic: " + string.Join(", ", d.GetFlagDic().Select(f => f.Key + "=" + f.Value)));
        // Clear empties the scene, and BuildDrilling sets the round table and GM globals again.
        Host.Clear();
        Drilling other = Host.BuildDrilling(null).Gun;
        // All three dictionaries go to the same spawned Drilling in turn, so the empty one applies
        // on top of the Shotgun state.
        foreach (string saved in new[] { "Shotgun", null, "Rifle" })
        {
            var flags = new Dictionary<string, string>();
            if (saved != null) flags["DrillingMode"] = saved;
            other.ConfigureFromFlagDic(flags);
            Console.WriteLine("  a second Drilling given {" + (saved == null ? "" : "DrillingMode: " + saved) + "}: " + other.CurrentMode + ", RoundType " + (int)other.RoundType);
        }
        // These flags are applied inside setUp, before BuildBreakAction activates the frame, and
        // so before Awake.
        Drilling early = Host.BuildDrilling(new Dictionary<string, string> { { "DrillingMode", "Shotgun" } }).Gun;
        Console.WriteLine("  configured as Shotgun before Awake: " + early.CurrentMode + ", RoundType " + (int)early.RoundType);
    }
}
