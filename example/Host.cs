using System;
using System.Collections.Generic;
using System.Reflection;
using GarlaTro.Break;
using GarlaTro.DrillingRifle;
using FistVR;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>A break-action weapon, its barrel on a hinge with a foregrip, and the two hands.</summary>
public class Rig<T> where T : BreakActionWeapon
{
    public T Gun;
    public GameObject Barrel;
    public BreakActionForegrip Grip;
    public FVRViveHand Hand, OffHand;

    /// <summary>No Rigidbody, no HingeJoint, parented to the weapon.</summary>
    public bool Welded
    {
        get { return Barrel.GetComponent<Rigidbody>() == null && Barrel.GetComponent<HingeJoint>() == null && Barrel.transform.parent == Gun.transform; }
    }

    /// <summary>Turns the latch and the barrel's hinge as the player's hands would, and runs a frame.</summary>
    public void Move(float latch, float hinge)
    {
        Gun.m_latchRot = latch;
        Barrel.transform.localEulerAngles = new Vector3(hinge, 0f, 0f);
        Application.RunFrame(0.02f);
    }
}

/// <summary>
/// The host's part, as the game does it: builds objects, puts the scripts on them, spawns them and
/// runs frames. The example and the tests build their scenes here.
/// </summary>
public static class Host
{
    public static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>Destroys every object, as leaving a scene does.</summary>
    public static void Clear()
    {
        foreach (GameObject go in Object.FindObjectsOfType<GameObject>(true)) Object.Destroy(go);
        Application.RunFrame(0.02f);
    }

    /// <summary>Runs frames of 0.02 seconds adding up to the given time.</summary>
    public static void Run(float seconds)
    {
        for (int i = (int)System.Math.Round(seconds / 0.02f); i > 0; i--)
            Application.RunFrame(0.02f);
    }

    /// <summary>A root with a collider child, an inactive collider child and a child without one, spawned.</summary>
    public static GameObject SpawnBloodBond()
    {
        var root = new GameObject("Ammo");
        root.SetActive(false);
        Child("Shell", root).AddComponent<BoxCollider>();
        var hidden = Child("HiddenShell", root);
        hidden.AddComponent<BoxCollider>();
        hidden.SetActive(false);
        Child("Label", root);
        root.AddComponent<BloodBondSR>();
        root.SetActive(true);
        return root;
    }

    /// <summary>
    /// A root with a pair in Group 1 (0..0.5 and 0.5..1), one with Probability 1 and one in Group 0
    /// with Probability 0.3, spawned.
    /// </summary>
    public static GameObject SpawnLoot()
    {
        var root = new GameObject("Loot");
        root.SetActive(false);
        AddRandom(root, "Left", 1, 0f, 0.5f);
        AddRandom(root, "Right", 1, 0.5f, 0.5f);
        AddRandom(root, "Always", 0, 0f, 1f);
        AddRandom(root, "Rare", 0, 0f, 0.3f);
        root.SetActive(true);
        return root;
    }

    private static void AddRandom(GameObject root, string name, int group, float start, float probability)
    {
        var random = Child(name, root).AddComponent<ComponentActivateRandomRuntime>();
        random.Group = group;
        random.SelectionStart = start;
        random.Probability = probability;
    }

    /// <summary>An object with two child renderers and a CryErosionDriver with none listed.</summary>
    public static CryErosionDriver BuildStatue()
    {
        var statue = new GameObject("Statue");
        Child("Body", statue).AddComponent<Renderer>();
        Child("Head", statue).AddComponent<Renderer>();
        return statue.AddComponent<CryErosionDriver>();
    }

    public static float Erosion(Renderer renderer)
    {
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        return block.GetFloat(Shader.PropertyToID("_ErosionValue"));
    }

    /// <summary>A joint waggling forward around the right axis, limits 60 left and 20 right, with a graphic.</summary>
    public static CustomWaggleJoint BuildWaggle(bool invert)
    {
        var pivot = new GameObject("Pivot");
        var joint = pivot.AddComponent<CustomWaggleJoint>();
        joint.waggleAxis = Vector3.forward;
        joint.rotationAxis = Vector3.right;
        joint.damping = 0.5f;
        joint.angleLimitLeft = 60f;
        joint.angleLimitRight = 20f;
        joint.invertWaggleAxis = invert;
        joint.hingeGraphic = Child("Graphic", pivot).transform;
        return joint;
    }

    /// <summary>Where the joint's particle is from its pivot.</summary>
    public static Vector3 Particle(CustomWaggleJoint joint)
    {
        FieldInfo field = typeof(CustomWaggleJoint).GetField("particlePos", BindingFlags.Instance | BindingFlags.NonPublic);
        return (Vector3)field.GetValue(joint) - joint.transform.position;
    }

    /// <summary>The particle's signed angle from the rest direction around the joint's rotation axis.</summary>
    public static float HingeAngle(CustomWaggleJoint joint)
    {
        Vector3 rest = joint.invertWaggleAxis ? -joint.waggleAxis : joint.waggleAxis;
        Vector3 particle = Particle(joint);
        return Vector3.Angle(rest, particle) * Mathf.Sign(Vector3.Dot(joint.rotationAxis, Vector3.Cross(rest, particle)));
    }

    public static FireLightFlicker BuildFire(float flickerMin, float flickerMax)
    {
        var fire = new GameObject("Fire");
        fire.AddComponent<Light>();
        var flicker = fire.AddComponent<FireLightFlicker>();
        flicker.BaseIntensity = 2f;
        flicker.FlickerMin = flickerMin;
        flicker.FlickerMax = flickerMax;
        return flicker;
    }

    /// <summary>A lace, 30 degrees at most from its rest, colliding with layer 8, under a stock.</summary>
    public static GunStockLace BuildLace()
    {
        var lace = Child("Lace", new GameObject("Stock")).AddComponent<GunStockLace>();
        lace.maxDeviationAngle = 30f;
        lace.collisionMask = 1 << 8;
        return lace;
    }

    public static float LaceAngle(GunStockLace lace)
    {
        return Vector3.Angle(Vector3.down, lace.transform.rotation * Vector3.down);
    }

    /// <summary>A box on the given layer under the stock, its face 0.15 behind the lace as the stock moves, within its length.</summary>
    public static void PlaceBox(GunStockLace lace, int layer)
    {
        var box = Child("Box", lace.transform.parent.gameObject);
        box.layer = layer;
        box.transform.localPosition = new Vector3(-0.3f, -0.3f, 0f);
        box.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.5f, 4f);
    }

    /// <summary>Moves the stock 0.02 sideways each frame for the given frames, then lets it hang: the angle each frame.</summary>
    public static float[] SwingLace(GunStockLace lace, int moving)
    {
        var angles = new float[100];
        for (int i = 0; i < angles.Length; i++)
        {
            if (i < moving) lace.transform.parent.position += new Vector3(0.02f, 0f, 0f);
            Application.RunFrame(0.02f);
            angles[i] = LaceAngle(lace);
        }
        return angles;
    }

    /// <summary>A ClosedBoltWeapon with a CooldownSound: clips Hiss and Ping, 3 to 4 shots, 0.5 to 1 s delay, reset 1.5 s.</summary>
    public static ClosedBoltWeapon BuildCooldownGun()
    {
        var gun = new GameObject("Rifle");
        var weapon = gun.AddComponent<ClosedBoltWeapon>();
        weapon.Chamber = Child("Chamber", gun).AddComponent<FVRFireArmChamber>();
        var sound = gun.AddComponent<CooldownSound>();
        sound.audioClips = new[] { new AudioClip { name = "Hiss", length = 0.8f }, new AudioClip { name = "Ping", length = 0.4f } };
        sound.minShots = 3;
        sound.maxShots = 4;
        sound.minDelay = 0.5f;
        sound.maxDelay = 1f;
        sound.resetTime = 1.5f;
        return weapon;
    }

    /// <summary>Fires as the bolt does: the spent round out, a new one chambered on one frame and fired on the next.</summary>
    public static void Shoot(ClosedBoltWeapon weapon)
    {
        FVRFireArmRound spent = weapon.Chamber.EjectRound(Vector3.zero, Vector3.zero, Vector3.zero, false);
        if (spent != null) Object.Destroy(spent.gameObject);
        weapon.Chamber.Autochamber(default(FireArmRoundClass));
        Application.RunFrame(0.02f);
        weapon.Chamber.Fire();
        Application.RunFrame(0.02f);
    }

    /// <summary>
    /// A weapon of type T spawned with a barrel 0.3 in front (Rigidbody mass 1.5, drag 0.1, no
    /// gravity; HingeJoint around right, limits 0 to 60, a spring) and a BreakActionForegrip that
    /// is its AltGrip; HingeLimit 45, HingeEjectLimit 30. setUp finishes the weapon before the spawn.
    /// </summary>
    public static Rig<T> BuildBreakAction<T>(Action<T> setUp) where T : BreakActionWeapon
    {
        var rig = new Rig<T>();
        var frame = new GameObject(typeof(T).Name);
        frame.SetActive(false);
        rig.Barrel = new GameObject("Barrel");
        rig.Barrel.transform.position = new Vector3(0f, 0f, 0.3f);
        var body = rig.Barrel.AddComponent<Rigidbody>();
        body.mass = 1.5f;
        body.drag = 0.1f;
        body.useGravity = false;
        var hinge = rig.Barrel.AddComponent<HingeJoint>();
        hinge.axis = Vector3.right;
        hinge.connectedBody = frame.AddComponent<Rigidbody>();
        hinge.connectedAnchor = new Vector3(0f, 0f, 0.1f);
        hinge.useLimits = true;
        hinge.limits = new JointLimits { min = 0f, max = 60f };
        hinge.useSpring = true;
        hinge.spring = new JointSpring { spring = 5f, damper = 1f };
        rig.Grip = rig.Barrel.AddComponent<BreakActionForegrip>();
        rig.Grip.Hinge = hinge;
        rig.Grip.RB = body;
        rig.Gun = frame.AddComponent<T>();
        rig.Gun.Hinge = hinge;
        rig.Gun.HingeLimit = 45f;
        rig.Gun.HingeEjectLimit = 30f;
        rig.Gun.AltGrip = rig.Grip;
        rig.Grip.PrimaryObject = rig.Gun;
        rig.Hand = new GameObject("Hand").AddComponent<FVRViveHand>();
        rig.OffHand = new GameObject("OffHand").AddComponent<FVRViveHand>();
        GM.CurrentMovementManager = new FVRMovementManager { Hands = new[] { rig.Hand, rig.OffHand } };
        GM.CurrentPlayerBody = new FVRPlayerBody();
        if (setUp != null) setUp(rig.Gun);
        frame.SetActive(true);
        return rig;
    }

    public const FireArmRoundType RifleType = (FireArmRoundType)12, ShotgunType = (FireArmRoundType)21;
    public const FireArmRoundClass RifleClass = (FireArmRoundClass)1, ShotgunClass = (FireArmRoundClass)2;

    /// <summary>
    /// A Drilling held by the hand: one rifle barrel, a shotgun chamber, muzzles, sight, switch and
    /// trigger on a break action; the ammo table knows one class of each type. The flags, when
    /// given, configure it before the spawn.
    /// </summary>
    public static Rig<Drilling> BuildDrilling(Dictionary<string, string> flagsBeforeSpawn)
    {
        AM.ClassesByType[RifleType] = new List<FireArmRoundClass> { RifleClass };
        AM.ClassesByType[ShotgunType] = new List<FireArmRoundClass> { ShotgunClass };
        Rig<Drilling> rig = BuildBreakAction<Drilling>(d =>
        {
            GameObject frame = d.gameObject;
            d.RoundType = RifleType;
            var chamber = Child("RifleChamber", frame).AddComponent<FVRFireArmChamber>();
            chamber.RoundType = RifleType;
            d.Barrels = new[] { new BreakActionWeapon.BreakActionBarrel { Chamber = chamber } };
            d.ShotgunChamber = Child("ShotgunChamber", frame).AddComponent<FVRFireArmChamber>();
            d.MuzzlePos = Child("RifleMuzzle", frame).transform;
            d.ShotgunMuzzle = Child("ShotgunMuzzle", frame).transform;
            d.RifleSight = Child("RifleSight", frame).transform;
            d.SwitchTransform = Child("Switch", frame).transform;
            d.SwitchPosition_Shotgun = new Vector3(0f, 0f, 0.01f);
            d.ShotgunTrigger = Child("ShotgunTrigger", frame).transform;
            d.ShotgunTriggerPulled = 20f;
            d.ShotgunRecoilProfile = new FVRFireArmRecoilProfile { name = "ShotgunRecoil" };
            if (flagsBeforeSpawn != null) d.ConfigureFromFlagDic(flagsBeforeSpawn);
        });
        rig.Hand.CurrentInteractable = rig.Gun;
        return rig;
    }

    public static FVRFireArmRound MakeRound(FireArmRoundType type, FireArmRoundClass roundClass, bool spent)
    {
        var round = new GameObject("Round " + roundClass).AddComponent<FVRFireArmRound>();
        round.RoundType = type;
        round.RoundClass = roundClass;
        round.IsSpent = spent;
        return round;
    }

    /// <summary>Gives the hand this input for a frame; the presses last that frame only.</summary>
    public static void Frame(FVRViveHand hand, HandInput input)
    {
        hand.Input = input;
        Application.RunFrame(0.02f);
        hand.Input.TouchpadDown = hand.Input.AXButtonDown = hand.Input.TriggerUp = false;
    }

    /// <summary>Releases the trigger, then pulls it to the given value.</summary>
    public static void Pull(FVRViveHand hand, float trigger)
    {
        Frame(hand, new HandInput { TriggerUp = true });
        Frame(hand, new HandInput { TriggerFloat = trigger });
    }
}
