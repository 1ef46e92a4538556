// Stand-in for the Unity engine's physics, rendering, light and audio components: they keep their
// settings and simulate, render and play nothing. Physics.Raycast tests BoxColliders as
// axis-aligned boxes; AudioSource logs what it plays. Only what src/, the example and the tests call.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>A box of the given size around the object's position plus center, not rotated.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>The nearest BoxCollider within maxDistance, on an active object whose layer is in the mask.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            // Only BoxColliders are tested here. Each is treated as a box aligned with the world
            // axes at the object's position plus its center, with rotation and scale ignored.
            // Unity tests every collider shape and orients boxes with their transform. As in
            // Unity, a ray that starts inside a box does not hit it, because near is then below
            // zero.
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            bool found = false;
            foreach (GameObject go in Engine.Objects)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.m_components)
                {
                    var box = c as BoxCollider;
                    if (box == null || !box.enabled) continue;
                    Vector3 center = go.transform.position + box.center;
                    float near = float.NegativeInfinity, far = float.PositiveInfinity;
                    var normal = Vector3.zero;
                    bool miss = false;
                    for (int i = 0; i < 3 && !miss; i++)
                    {
                        float min = center[i] - box.size[i] * 0.5f, max = center[i] + box.size[i] * 0.5f;
                        if (Math.Abs(dir[i]) < 1e-8f)
                        {
                            miss = origin[i] < min || origin[i] > max;
                            continue;
                        }
                        float t1 = (min - origin[i]) / dir[i], t2 = (max - origin[i]) / dir[i];
                        if (Math.Min(t1, t2) > near)
                        {
                            near = Math.Min(t1, t2);
                            normal = Vector3.zero;
                            normal[i] = dir[i] > 0f ? -1f : 1f;
                        }
                        far = Math.Min(far, Math.Max(t1, t2));
                    }
                    if (miss || near > far || near < 0f || near > maxDistance || (found && near >= hitInfo.distance)) continue;
                    hitInfo = new RaycastHit { point = origin + dir * near, normal = normal, distance = near };
                    found = true;
                }
            }
            return found;
        }
    }

    public enum RigidbodyInterpolation { None, Interpolate }
    public enum CollisionDetectionMode { Discrete, Continuous }
    [Flags] public enum RigidbodyConstraints { None = 0 }

    /// <summary>
    /// Nothing here simulates physics: velocity, angularVelocity, mass and gravity never move the
    /// object. Unity's physics step integrates them on each fixed update.
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool useGravity = true;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyConstraints constraints;
        public Vector3 velocity;
        public Vector3 angularVelocity;
    }

    public struct JointLimits
    {
        public float min;
        public float max;
    }

    public struct JointSpring
    {
        public float spring;
        public float damper;
    }

    public struct JointMotor { }

    /// <summary>
    /// The hinge only keeps its settings and constrains no body, unlike Unity's joint.
    /// </summary>
    public class HingeJoint : Component
    {
        public Vector3 axis = Vector3.right;
        public Vector3 anchor;
        public Vector3 connectedAnchor;
        public bool autoConfigureConnectedAnchor = true;
        public Rigidbody connectedBody;
        public bool useLimits;
        public JointLimits limits;
        public bool useSpring;
        public JointSpring spring;
        public bool useMotor;
        public JointMotor motor;
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();

        public void SetFloat(int nameID, float value) { m_floats[nameID] = value; }

        public float GetFloat(int nameID)
        {
            float value;
            return m_floats.TryGetValue(nameID, out value) ? value : 0f;
        }
    }

    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock m_block = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.m_floats.Clear();
            foreach (var pair in m_block.m_floats) dest.m_floats[pair.Key] = pair.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_block.m_floats.Clear();
            foreach (var pair in properties.m_floats) m_block.m_floats[pair.Key] = pair.Value;
        }
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_ids.TryGetValue(name, out id)) s_ids[name] = id = s_ids.Count + 1;
            return id;
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public enum AudioRolloffMode { Logarithmic }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public float spatialBlend;
        public bool playOnAwake = true;
        public AudioRolloffMode rolloffMode;
        public AudioClip clip;

        /// <summary>
        /// Writes a log line instead of playing sound, and ignores the source's own clip,
        /// spatialBlend and rolloffMode.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            Debug.Log(string.Format("{0} plays {1} at volume {2} (t={3:F2})", name, clip.name, volumeScale, Time.time));
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
        public static Color yellow { get { return new Color(1f, 0.92f, 0.016f, 1f); } }
    }

    /// <summary>Draws nothing: there is no editor view.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
