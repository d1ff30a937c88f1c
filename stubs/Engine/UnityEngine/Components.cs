// Stand-in for Unity's built-in components and assets. Renderers, audio, particles, cameras and
// colliders keep their state and draw or play nothing; textures are blank. Animators play a
// placeholder of their controller: states by name, each a short fixed time, and their events.
// Physics gives only trigger contacts between sphere colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>A valid 1x1 PNG: the blank picture every placeholder stands for.</summary>
        internal static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public bool LoadImage(byte[] data)
        {
            // PNG keeps width and height big-endian at bytes 16..23.
            if (data == null || data.Length < 24 || data[1] != 'P') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
        public byte[] EncodeToPNG() { return BlankPng; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, name = texture != null ? texture.name : "" }; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        public Color color = Color.white;
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetTexture(string name, Texture value) { _textures[name] = value; }
        public Texture GetTexture(string name) { return _textures.TryGetValue(name, out Texture t) ? t : null; }
    }

    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, mute;
        public float volume = 1f;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; }
        /// <summary>The clips played one shot, in order: what would have been heard.</summary>
        public readonly List<AudioClip> oneShots = new List<AudioClip>();
        public void PlayOneShot(AudioClip clip) { oneShots.Add(clip); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { oneShots.Add(clip); }
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        public bool IsName(string stateName) { return name == stateName; }
        public override string ToString() { return name; }
    }

    /// <summary>
    /// Keeps its parameters, and plays a placeholder of the controller (the art is not here): a
    /// trigger or CrossFade enters the state of that name, which lasts stateTime and then returns
    /// to the first state. Entering a state sends OnAnimationEvent for each event that "events"
    /// pairs with it ("State=Event, …").
    /// </summary>
    public class Animator : Behaviour
    {
        const float stateTime = 0.5f;
        static readonly List<Animator> _live = new List<Animator>();
        public string state = "", events = "";
        string _first;
        float _leaveAt;
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        public Animator() { _live.Add(this); }
        public void SetFloat(string name, float value) { _floats[name] = value; }
        public void SetTrigger(string name) { Enter(name); }
        /// <summary>The placeholder takes a trigger at once, so none is left waiting.</summary>
        public void ResetTrigger(string name) { }
        public void CrossFade(string stateName, float transitionDuration) { Enter(stateName); }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { name = state }; }

        void Enter(string stateName)
        {
            if (_first == null) _first = state;
            state = stateName;
            _leaveAt = Time.time + stateTime;
            foreach (string[] pair in events.Split(',').Select(e => e.Split('=')))
                if (pair.Length == 2 && pair[0].Trim() == stateName) SendMessage("OnAnimationEvent", pair[1].Trim());
        }

        /// <summary>Each frame: a state whose time is up returns to the first state.</summary>
        internal static void Step()
        {
            _live.RemoveAll(a => a.destroyed);
            foreach (Animator a in _live.ToArray())
                if (a._first != null && a.state != a._first && Time.time >= a._leaveAt && !a.gameObject.isAsset && a.isActiveAndEnabled) a.Enter(a._first);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        public Material material { get { return sharedMaterial ?? (sharedMaterial = new Material()); } set { sharedMaterial = value; } }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer { public Sprite sprite; }

    public class ParticleSystem : Component
    {
        public struct EmitParams { public Vector3 position { get; set; } }
        public bool isPlaying { get; private set; }
        public float emissionRate { get; set; }
        public int emitted { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Emit(EmitParams emitParams, int count) { emitted += count; }
    }

    public class ParticleEmitter : Component { public bool emit = true; }

    public class Camera : Behaviour
    {
        /// <summary>An orthographic camera over the screen: one world unit a pixel, centred.</summary>
        public static int screenWidth = 1280, screenHeight = 720;
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            return transform.position + new Vector3(p.x - screenWidth / 2f, p.y - screenHeight / 2f, 0);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    /// <summary>The game's sphere colliders are its gesture triggers, so they start as triggers.</summary>
    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public SphereCollider() { isTrigger = true; Physics.spheres.Add(this); }
    }

    /// <summary>
    /// Trigger contacts only, between sphere colliders (box colliders are the UI's click areas):
    /// when a sphere comes to overlap a trigger sphere, both get OnTriggerEnter.
    /// </summary>
    internal static class Physics
    {
        internal static readonly List<SphereCollider> spheres = new List<SphereCollider>();
        static HashSet<(Collider, Collider)> _contacts = new HashSet<(Collider, Collider)>();

        internal static void Step()
        {
            spheres.RemoveAll(c => c.destroyed);
            List<SphereCollider> colliders = spheres.Where(c => c.enabled && !c.gameObject.isAsset && c.gameObject.activeInHierarchy).ToList();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            foreach (SphereCollider trigger in colliders.Where(c => c.isTrigger))
                foreach (SphereCollider other in colliders)
                {
                    if (other.gameObject == trigger.gameObject || (other.isTrigger && other.GetInstanceID() < trigger.GetInstanceID())) continue;
                    if (Vector3.Distance(trigger.transform.position, other.transform.position) > Radius(trigger) + Radius(other)) continue;
                    now.Add((trigger, other));
                    if (_contacts.Contains((trigger, other))) continue;
                    trigger.SendMessage("OnTriggerEnter", other);
                    other.SendMessage("OnTriggerEnter", trigger);
                }
            _contacts = now;
        }

        static float Radius(SphereCollider c)
        {
            Vector3 s = c.transform.lossyScale;
            return c.radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
    }
}
